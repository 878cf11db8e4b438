/*
 * Before Attack.Start runs for the local player's axe, a chained attack that follows a finisher
 * has its chain level rewound, so the combo does not restart from the first swing.
 */
using HarmonyLib;

using Core;

namespace Talents.Berserker.Patches;

[HarmonyPatch(typeof(Attack), "Start")]
public static class BerserkerAxeMasteryPatch {
    private static void Prefix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon, Attack previousAttack) {
        if (previousAttack == null) return;
        if (character is not Player player || player != Player.m_localPlayer) return;
        if (weapon?.m_shared?.m_skillType != Skills.SkillType.Axes) return;

        int num = __instance.m_attackChainLevels;
        if (num < 2) return;
        if (previousAttack.m_nextAttackChainLevel != 0) return; // not a finisher.

        TalentRuntime runtime = TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_axe_mastery")) return;

        // Example: a 3-level chain sets level 1, so the next swing repeats the middle swing rather
        // than level 0.
        previousAttack.m_nextAttackChainLevel = num - 2;
    }
}
