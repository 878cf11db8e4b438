using Core;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Master at Arms: a polearm or spear hit that deals pierce damage applies Impale, a share of that damage dealt over four seconds.
public static class WarriorMasterAtArmsPatch
{
	public static void OnCharacterDamagePostfix(Character instance, HitData hit)
	{
		if (hit?.m_skill is not (Skills.SkillType.Polearms or Skills.SkillType.Spears)) return;

		if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;

		if (!TalentRuntimeService.HasTalent(player, "warrior_master_at_arms")) return;

		if (instance == null || instance.IsPlayer() || instance.IsDead()) return;

		if (hit.m_damage.m_pierce <= 0f) return;
		// Only pierce damage feeds Impale, scaled by the creature-armour factor for this hit.
		var damage = hit.m_damage.m_pierce * Balance.CreatureArmor.HitKeep(instance, hit);
		var impaleDamagePercentage = TalentRuntimeService.GetValue(player, "warrior_master_at_arms_impale_pct");
		// Split over the bleed's four one-second ticks. Worked example: 40 damage × 0.5 = 20, so 5
		// per tick. The result is rounded because it travels as the item level.
		var impaleDps = Mathf.RoundToInt(damage * impaleDamagePercentage / 4f);

		instance.GetSEMan().AddStatusEffect(SE_WarriorImpale.Hash, true, impaleDps);
	}
}
