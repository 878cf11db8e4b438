using System;

namespace UI
{
    /// <summary>
    /// Ambient motion of the tree: every node hovers at its own slowly drifting scale. It is a pure sine
    /// of time with no state, so it costs a few trig calls per node per frame.
    /// </summary>
    public static class TreeFx
    {
        /// <summary>
        /// Scale multiplier around 1 for the node at <paramref name="phase"/>: three detuned sine
        /// waves, multiplied and scaled by <paramref name="intensity"/>.
        /// </summary>
        public static float Glimmer(float time, float speed, float intensity, float phase)
        {
            float t = phase + time * speed;
            // Each factor lies in [-1, 1], so the result stays within 1 ± intensity.
            float twinkle = (float)(Math.Sin(t) * Math.Sin(t * 0.56436) * Math.Cos(t * 0.758348));
            return 1f + twinkle * intensity;
        }

        /// <summary>
        /// Stable per-node phase from the id: the same node lives the same rhythm in every session.
        /// String.GetHashCode is randomized per process on modern .NET, so it is deliberately avoided here.
        /// </summary>
        public static float PhaseOf(string id)
        {
            uint h = 17;
            string s = id ?? string.Empty;
            for (int i = 0; i < s.Length; i++)
                h = h * 31 + s[i];
            // The low 16 bits map to a phase in [0, 2π).
            return (h & 0xFFFF) / 65536f * (float)(Math.PI * 2);
        }
    }
}
