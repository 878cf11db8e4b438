using TMPro;
using UnityEngine;

namespace Talents.Shared
{
    // Keeps a status effect's on-screen row alive by re-applying it with its timer reset.
    public static class StateDisplay
    {
        public const float Ttl = 0.5f;

        // Restart the effect's timer without re-deriving anything. Call it from the place that keeps the
        // effect true rather than from every frame of its duration.
        public static void Refresh(Character character, int hash)
        {
            // With resetTime set, an effect already present has its timer restarted. The hash
            // selects the effect.
            character.GetSEMan().AddStatusEffect(hash, resetTime: true);
        }
    }
}
