/*
 * Harmony patch around Attack.FireProjectileBurst that raises projectile speed for the local
 * player by the projectile velocity percentage during the burst, then restores the original
 * speeds. The prefix records which attack it scaled and that attack's base values. The postfix
 * restores only that attack, so attacks the prefix skipped keep their values.
 */
using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Hunter {
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    public static class HunterSteadyAimPatch {
        private static Attack s_scaledAttack;
        private static float s_baseVel;
        private static float s_baseVelMin;
        static void Prefix(Attack __instance) {
            Character character = __instance.m_character;
            if (!(character is Player player) || (Object)player != (Object)Player.m_localPlayer) return;
            if (__instance.m_weapon == null) return;
            TalentRuntime runtime = TalentRuntimeService.Get(player);
            if (runtime == null) return;
            float velocityPct = runtime.Cache.GetFloat("projectile_velocity_pct", 0f);
            if (velocityPct <= 0f) return;
            float multiplier = 1f + velocityPct;
            s_scaledAttack = __instance;
            s_baseVel = __instance.m_projectileVel;
            s_baseVelMin = __instance.m_projectileVelMin;
            // Example: 0.25 turns a velocity of 60 into 75.
            __instance.m_projectileVel *= multiplier;
            __instance.m_projectileVelMin *= multiplier;
        }

        static void Postfix(Attack __instance) {
            if (s_scaledAttack != __instance) return;
            __instance.m_projectileVel = s_baseVel;
            __instance.m_projectileVelMin = s_baseVelMin;
            s_scaledAttack = null;
        }
    }
}
