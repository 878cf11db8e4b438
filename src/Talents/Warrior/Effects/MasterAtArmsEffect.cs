using Core;
using static Skills;

namespace Talents.Warrior.Effects;

// Master at Arms grants a slash bonus to swords and axes and a stagger modifier to clubs.

internal static class MasterAtArmsEffect
{
	public static void Register()
	{
		Core.SE_TalentPassives.RegisterAttack(OnAttack);
	}

	internal static float AttackBonus(Player player, SkillType skill)
	{
		// Only axes and swords get the slash bonus. Other skills, or no talent, return 0.
		if (skill is not (SkillType.Axes or SkillType.Swords)) return 0f;

		return TalentRuntimeService.HasTalent(player, "warrior_master_at_arms")
			? TalentRuntimeService.GetValue(player, "warrior_master_at_arms_slash_pct")
			: 0f;
	}

	private static void OnAttack(Character character, SkillType skill, ref HitData hitData)
	{
		if (character is not Player player) return;

		if (!TalentRuntimeService.HasTalent(player, "warrior_master_at_arms")) return;

		if (skill != SkillType.Clubs) return;

		// Stagger modifier while wielding a club.
		hitData.m_staggerMultiplier *= 1 + TalentRuntimeService.GetValue(player, "warrior_master_at_arms_stagger_mod");
	}
}
