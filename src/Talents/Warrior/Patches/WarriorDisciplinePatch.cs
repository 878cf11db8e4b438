using Core;
using Talents.Warrior.Effects;
using UnityEngine;
using static Skills;

namespace Talents.Warrior.Patches;

// Warrior Discipline — a perfect block marks the attacker for a few seconds; your next melee hit on that creature bursts some stamina back.
public static class WarriorDisciplinePatch
{
	public const float MarkWindow = 3f;

	/// <summary>
	/// Only one creature is marked at a time; a newer perfect block replaces the earlier mark and
	/// restarts its window.
	/// </summary>
	private static Character _markedTarget;
	private static float _windowExpiry;

	private static bool IsMelee(SkillType skill)
	{
		return skill is SkillType.Axes or SkillType.Clubs or SkillType.Knives or SkillType.Polearms
			or SkillType.Spears or SkillType.Swords or SkillType.Unarmed;
	}

	// A perfect block arms the window for whatever landed it.
	public static void OnHumanoidBlockAttackPostfix(Humanoid instance, Character attacker, bool perfectParry)
	{
		if (instance is not Player player || player != Player.m_localPlayer) return;
		if (!TalentRuntimeService.HasTalent(player, "warrior_discipline")) return;
		if (attacker == null) return;
		if (!perfectParry) return;

		_markedTarget = attacker;
		_windowExpiry = Time.time + MarkWindow;
	}

	// The marked creature's next melee hit by the local player pays out.
	public static void OnCharacterDamagePrefix(Character instance, HitData hit)
	{
		// Unity's null test also treats a destroyed creature as no mark.
		if (!_markedTarget || instance != _markedTarget) return;
		// An expired mark is cleared here, on the next damage to that creature, not by a timer.
		if (Time.time > _windowExpiry)
		{
			_markedTarget = null;
			return;
		}

		// only melee hits spend the mark; projectiles, magic and fall damage leave it in place
		if (!IsMelee(hit.m_skill)) return;

		var attacker = hit.GetAttacker() as Player;
		if (attacker == null || attacker != Player.m_localPlayer) return;

		// Cleared before the effect is added, so one perfect block pays out once.
		_markedTarget = null;
		attacker.GetSEMan().AddStatusEffect(SE_WarriorDisciplineStamina.Hash, true);
	}
}
