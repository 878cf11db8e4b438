using Core;
using HarmonyLib;
using SkillsReworked;

namespace Talents.Berserker.Patches;

// Axe Mastery: when an axe attack chains from a previous attack whose next chain level
// is 0, the chain continues at the second-to-last level of this attack's chain instead.
[HarmonyPatch(typeof(Attack), "Start")]
public static class BerserkerAxeMasteryPatch
{
    /// <summary>
    /// Runs before Attack.Start, so changing the previous attack's next chain level changes the
    /// level this attack starts from.
    /// </summary>
    private static void Prefix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon,
        Attack previousAttack)
    {
        if (previousAttack == null)
            return;

        if (character is not Player player || player != Player.m_localPlayer)
            return;

        if (weapon?.m_shared?.m_skillType != Skills.SkillType.Axes)
            return;

        // A chain shorter than two levels has no level to skip to.
        var chainLevels = __instance.m_attackChainLevels;
        if (chainLevels < 2)
            return;

        if (previousAttack.m_nextAttackChainLevel != 0)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_axe_mastery"))
            return;

        // With four chain levels, the chain resumes at level 2 instead of level 0.
        previousAttack.m_nextAttackChainLevel = chainLevels - 2;
    }
}
