using System;

namespace UI;

/// <summary>
/// How the lit colour travels before it settles. Kept free of Unity so the
/// arithmetic that drives the effect can be read or retuned in isolation.
///
/// The wave is a flat circle travelling outward at a set speed: a node lights
/// once the circle reaches it, and a path lights along the prefix the circle
/// has crossed. Because the speed is set per wave from its farthest reach, a
/// wide tree takes no longer to cross than the set maximum.
/// </summary>
public static class LearnWave
{
    /// <summary>
    /// The travel speed for a wave whose farthest reach is
    /// <paramref name="farthest"/>, floored at <paramref name="minSpeed"/> so
    /// a wave with nothing far to reach still moves.
    /// </summary>
    public static float Speed(float farthest, float minSpeed, float maxSeconds)
        => Math.Max(minSpeed, farthest / Math.Max(maxSeconds, 0.01f));

    /// <summary>
    /// How much of a line the circle covers at the given radius, from zero to
    /// one. <paramref name="radii"/> runs outward along the line's vertices,
    /// with <paramref name="lengths"/> as the distance travelled up to each
    /// vertex; the covered share is interpolated within the segment the
    /// radius falls on.
    /// </summary>
    public static float Covered(float[] radii, float[] lengths, float radius)
    {
        // radii must rise outward, and lengths must have the same count.
        int count = radii.Length;
        if (count == 0 || radius < radii[0]) return 0f;
        float total = lengths[count - 1];
        // A line of zero total length lights all at once.
        if (total <= 0f) return 1f;

        // Find the first vertex the circle has not yet passed and interpolate
        // the travelled length along the segment leading to it.
        for (int i = 1; i < count; i++)
        {
            if (radii[i] <= radius) continue;

            // Here radii[i-1] <= radius < radii[i], so the divisor is positive. For example, radii
            // {100, 500}, lengths {0, 800} and radius 300 give frac 0.5, at 400, and a covered
            // share of 0.5.
            float frac = (radius - radii[i - 1]) / (radii[i] - radii[i - 1]);
            float at = lengths[i - 1] + (lengths[i] - lengths[i - 1]) * frac;
            return at / total;
        }
        // Past the last vertex the whole line is lit.
        return 1f;
    }

    /// <summary>
    /// Flare is nothing before a node is reached, rises smoothly over
    /// <paramref name="rise"/> once the wave meets it, then fades out over
    /// <paramref name="fade"/>.
    /// </summary>
    public static float Flare(float since, float rise, float fade)
    {
        if (since <= 0f) return 0f;
        // A rise of zero falls through to the fade without dividing by it.
        if (since < rise) return Smooth(since / rise);
        // With the defaults the flare peaks at 1 after 0.15 s and is back to 0 at 1.05 s.
        return 1f - Smooth((since - rise) / Math.Max(fade, 0.01f));
    }

    /// <summary>
    /// How strong the wave is once it has burst: full from the instant it goes
    /// off until it reaches its widest reach, then gone over <paramref name="fade"/>.
    /// </summary>
    public static float Strength(float t, float reach, float fade)
    {
        if (t <= reach) return 1f;
        // For example, 0.4 s into a 0.8 s fade gives Smooth(0.5) = 0.5, leaving half strength.
        return 1f - Smooth((t - reach) / Math.Max(fade, 0.01f));
    }

    private static float Smooth(float x)
    {
        // A clamped smoothstep: 0.25 maps to about 0.156, and 0.5 to 0.5.
        x = x < 0f ? 0f : x > 1f ? 1f : x;
        return x * x * (3f - 2f * x);
    }
}
