/*
 * Applies Deadeye talent values to ranged weapons: armor penetration for bows and crossbows, a
 * longer crossbow loading time, and a slower bow draw for the local player, all read from the
 * talent runtime.
 */
using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Hunter;

public static class HunterDeadeyePatch
{
    public static float ArmorPenetration(Player attacker, Skills.SkillType skill)
    {
        if (attacker == null) return 0f;
        if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows) return 0f;
        // Negative talent values clamp to zero penetration.
        return Mathf.Max(0f, TalentRuntimeService.GetValue(attacker, "hunter_deadeye_armor_pen_pct", 0f));
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeaponLoadingTime))]
    private static class HunterDeadeyeReloadPatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            if (__instance?.m_shared == null || __instance.m_shared.m_skillType != Skills.SkillType.Crossbows) return;
            if (!__instance.m_shared.m_attack.m_requiresReload || Player.m_localPlayer == null) return;

            float value = TalentRuntimeService.GetValue(Player.m_localPlayer, "hunter_power_draw_duration_pct", 0f);
            // A value of 0.5 turns a 2 s load into 3 s; the local player's talent is read for any
            // item queried.
            if (value > 0f) __result *= 1f + value;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateAttackBowDraw))]
    private static class HunterDeadeyeDurationPatch
    {
        private static void Postfix(Player __instance, ItemDrop.ItemData weapon, float dt)
        {
            if (__instance == null || __instance != Player.m_localPlayer) return;
            if (weapon?.m_shared?.m_attack == null || !weapon.m_shared.m_attack.m_bowDraw) return;

            var runtime = TalentRuntimeService.Get(__instance);
            if (runtime == null) return;

            float value = runtime.Cache.GetFloat("hunter_power_draw_duration_pct", 0f);
            if (value <= 0f) return;
            if (!__instance.m_attackHold) return;

            var draw = __instance.m_attackDrawTime;
            if (draw <= 0f) return;

            // Removes part of a fixed step from the draw time on each call while the attack is
            // held; a fixedDeltaTime of 0.02 and a value of 1 give an extra of 0.01.
            float extra = Time.fixedDeltaTime - Time.fixedDeltaTime / (1f + value);
            if (extra <= 0f) return;

            __instance.m_attackDrawTime -= extra;
            // Keeps the draw time from going negative.
            if (__instance.m_attackDrawTime < 0f) __instance.m_attackDrawTime = 0f;
        }
    }
}
