using System;
using HarmonyLib;

namespace Talents.Shared
{
    // While a player's bow or crossbow projectile runs Projectile.OnHit, its
    // stagger multiplier is carried onto any hit passed to
    // OnCharacterDamagePrefix; the previous value is restored afterwards.
    [HarmonyPatch(typeof(Projectile), "OnHit")]
    internal static class ProjectileStagger
    {
        /// <summary>
        /// The prior multiplier goes into __state so a nested OnHit restores the outer value.
        /// </summary>
        private static void Prefix(Projectile __instance, out float __state)
        {
            __state = _multiplier;
            var orig = __instance.m_originalHitData;
            bool playerRanged = orig?.GetAttacker() is Player
                && orig.m_skill is Skills.SkillType.Bows or Skills.SkillType.Crossbows;
            // Any non-player or non-bow/crossbow projectile resets the multiplier to 1, the
            // neutral value.
            _multiplier = playerRanged ? orig.m_staggerMultiplier : 1f;
        }

        /// <summary>
        /// Runs even when OnHit throws. Returning the exception rethrows it after the multiplier is
        /// restored.
        /// </summary>
        private static Exception Finalizer(Exception __exception, float __state)
        {
            _multiplier = __state;
            return __exception;
        }

        public static void OnCharacterDamagePrefix(HitData hit)
        {
            // A 1.5 arrow multiplier turns a hit's stagger multiplier of 1 into 1.5.
            if (_multiplier != 1f) hit.m_staggerMultiplier *= _multiplier;
        }

        private static float _multiplier = 1f;
    }
}
