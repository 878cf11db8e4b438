/*
 * Raises the damage of sword and axe hits and the stagger of club hits for players who have the
 * warrior_master_at_arms talent. It does this through an attack callback registered with
 * SE_TalentPassives.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Warrior.Effects;

/// <summary>
/// Master at Arms passive: damage scaling for swords and axes and a
/// stagger bonus for clubs.
/// </summary>
internal static class MasterAtArmsEffect
{
    /// <summary>
    /// Needs to run at startup so that OnAttack is invoked for attacks.
    /// </summary>
    public static void Register()
    {
        Core.SE_TalentPassives.RegisterAttack(OnAttack);
    }

    private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData)
    {
        if (character is not Player player) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_master_at_arms")) return;

        bool bladeSkill = skill == Skills.SkillType.Swords || skill == Skills.SkillType.Axes;
        if (bladeSkill)
            hitData.m_damage.Modify(1f + Core.TalentRuntimeService.GetValue(player, "warrior_master_at_arms_slash_pct", 0f));

        // A stagger value of 0.25 makes stagger 1.25 times larger, and this multiplies into
        // whatever stagger multiplier the hit already carries.
        if (skill == Skills.SkillType.Clubs)
            hitData.m_staggerMultiplier *= 1f + Core.TalentRuntimeService.GetValue(player, "warrior_master_at_arms_stagger_mod", 0f);
    }
}
