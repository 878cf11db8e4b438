/*
 * Reads Hunter Deadeye talent values and applies them to ranged weapons. It gives a bow or
 * crossbow armor-penetration fraction, scales crossbow loading time, and trims the accumulated bow
 * draw time on each draw update.
 */
using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Hunter
{
    public static class HunterDeadeyePatch
    {
        /// <summary>
        /// Returns 0 for a null attacker or any skill other than Bows or Crossbows. Otherwise it
        /// returns the talent value with negatives clamped to 0.
        /// </summary>
        public static float ArmorPenetration(Player attacker, Skills.SkillType skill)
        {
            if (attacker == null) return 0f;
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows) return 0f;
            return Mathf.Max(0f, TalentRuntimeService.GetValue(attacker, "hunter_deadeye_armor_pen_pct"));
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeaponLoadingTime))]
        private static class HunterDeadeyeReloadPatch
        {
            /// <summary>
            /// Applies only to crossbows that need reloading, and reads the local player's talents
            /// whatever item is asked about. With a value of 0.15, a 2 s load becomes 2 × 1.15 =
            /// 2.3 s.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (__instance?.m_shared == null || __instance.m_shared.m_skillType != Skills.SkillType.Crossbows) return;
                if (!__instance.m_shared.m_attack.m_requiresReload || Player.m_localPlayer == null) return;

                var durationPct = TalentRuntimeService.GetValue(Player.m_localPlayer, "hunter_power_draw_duration_pct");
                if (durationPct > 0f) __result *= 1f + durationPct;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UpdateAttackBowDraw))]
        private static class HunterDeadeyeDurationPatch
        {
            private static void Postfix(Player __instance, ItemDrop.ItemData weapon, float dt)
            {
                // Only the local player's draw is adjusted, and only for weapons whose attack uses
                // bow draw.
                if (__instance == null || __instance != Player.m_localPlayer) return;

                if (weapon?.m_shared?.m_attack == null || !weapon.m_shared.m_attack.m_bowDraw) return;

                var runtime = TalentRuntimeService.Get(__instance);
                if (runtime == null) return;

                var durationPct = runtime.Cache.GetFloat("hunter_power_draw_duration_pct");
                if (durationPct <= 0f) return;

                if (!__instance.m_attackHold) return;
                if (__instance.m_attackDrawTime <= 0f) return;

                // The amount is derived from Time.fixedDeltaTime, not the dt argument. With
                // fixedDeltaTime 0.02 and pct 0.25: 0.02 − 0.02/1.25 = 0.004 s is removed per
                // call, and the draw time is floored at 0.
                var extraTime = Time.fixedDeltaTime - Time.fixedDeltaTime / (1f + durationPct);
                if (extraTime <= 0f) return;

                __instance.m_attackDrawTime -= extraTime;
                if (__instance.m_attackDrawTime < 0f) __instance.m_attackDrawTime = 0f;
            }
        }
    }
}
