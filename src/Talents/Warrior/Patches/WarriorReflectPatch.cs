/*
 * On a local player's block, the prefix clones the incoming hit before the block resolves it. On a
 * perfect parry, the postfix deals a share of that hit's physical damage back to the attacker as a
 * new hit. The two handlers share static fields, so the prefix must run first.
 */
using Core;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Retaliation: a parried hit's own force comes back as a physical hit. Cloned before the blocked hit dealt anything.
public static class WarriorReflectPatch
{
	private static HitData _storedHit;
	private static Character _storedAttacker;

	public static void OnHumanoidBlockAttackPrefix(Humanoid instance, HitData hit, Character attacker)
	{
		_storedHit = null;
		_storedAttacker = null;

		if (instance is not Player player || player != Player.m_localPlayer) return;

		if (!TalentRuntimeService.HasTalent(player, "warrior_reflect")) return;

		if (hit == null) return;
		_storedHit = hit.Clone();
		_storedHit.m_damage = hit.m_damage.Clone();
		_storedAttacker = attacker;
	}

	public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
	{
		var hit = _storedHit;
		var attacker = _storedAttacker;
		// The stored fields are cleared before any check, so a hit from one block never carries
		// into a later one.
		_storedHit = null;
		_storedAttacker = null;

		if (hit == null || attacker == null || attacker.IsDead()) return;

		if (instance is not Player player || player != Player.m_localPlayer) return;

		if (!perfectParry) return;

		var reflectPct = TalentRuntimeService.GetValue(player, "warrior_reflect_pct");
		if (reflectPct <= 0f) return;

		ApplyReflect(player, attacker, hit, reflectPct);
	}

	private static void ApplyReflect(Player player, Character attacker, HitData originalHit, float reflectPct)
	{
		// Physical damage only.
		var damage = ProcHits.ClonePhysicalOnly(originalHit, reflectPct);
		if (damage.GetTotalDamage() <= 0f) return;

		// Along the player-to-attacker line, so it pushes instead of deflecting.
		var dir = attacker.transform.position - player.transform.position;
		// An attacker standing on top of the player gives a near-zero vector, so a fixed forward
		// direction is used instead of normalising it.
		if (dir.sqrMagnitude > 0.001f) dir.Normalize();
		else dir = Vector3.forward;

		var reflectHit = ProcHits.NewProcHit(attacker.GetCenterPoint(), player);
		reflectHit.m_damage = damage;
		reflectHit.m_dir = dir;
		reflectHit.m_ranged = false;
		reflectHit.m_skill = Skills.SkillType.None;
		attacker.Damage(reflectHit);
	}
}
