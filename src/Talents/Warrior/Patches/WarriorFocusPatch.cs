using Core;
using UnityEngine;
using static Skills;

namespace Talents.Warrior.Patches;

// Warrior Focus: hitting a creature focuses you on it; damage taken from the focused creature and from others is scaled by the focus value.
public static class WarriorFocusPatch
{
	public const float FocusDuration = 20f;

	/// <summary>
	/// One focus at a time; each qualifying melee hit replaces it and restarts the 20 s timer.
	/// </summary>
	private static Character _focusedTarget;
	private static float _focusExpiry;

	// Ranged and magic hits do not count as engaging; a stray arrow should not rewrite a melee fight.
	private static bool IsMelee(SkillType skill)
	{
		return skill is SkillType.Axes or SkillType.Clubs or SkillType.Knives or SkillType.Polearms
			or SkillType.Spears or SkillType.Swords or SkillType.Unarmed;
	}

	public static void OnWarriorHitTargetPrefix(Character instance, HitData hit)
	{
		// Players are never focused, and hits on dead creatures leave the focus unchanged.
		if (instance == null || instance.IsPlayer() || instance.IsDead()) return;

		// Only the local player's own melee hits set the focus.
		if (hit?.GetAttacker() is not Player player || player != Player.m_localPlayer) return;
		if (!TalentRuntimeService.HasTalent(player, "warrior_focus")) return;
		if (!IsMelee(hit.m_skill)) return;

		_focusedTarget = instance;
		_focusExpiry = Time.time + FocusDuration;
	}

	// +/- damage as the attacker deals it.
	public static void OnPlayerDamagedPrefix(Character instance, HitData hit)
	{
		if (instance is not Player player || player != Player.m_localPlayer) return;
		if (!TalentRuntimeService.HasTalent(player, "warrior_focus")) return;

		// Once the focus expires or dies it is dropped, and incoming hits are not scaled at all.
		if (_focusedTarget == null || Time.time > _focusExpiry || _focusedTarget.IsDead())
		{
			_focusedTarget = null;
			return;
		}

		var attacker = hit?.GetAttacker();
		if (attacker == null) return;

		var focusedBonus = TalentRuntimeService.GetValue(player, "warrior_focus_pct");
		// Worked example: a value of 0.2 gives ×1.2 on hits from the focused creature and ×0.8 on
		// hits from anything else.
		hit.ApplyModifier(attacker == _focusedTarget ? 1f + focusedBonus : 1f - focusedBonus);
	}
}
