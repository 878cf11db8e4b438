using HarmonyLib;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Hamstring: landing a hit while the creature is staggered slows it and strips a slice of armour.
// Reads the percentages the attacker's client publishes on its ZDO.
[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
public static class WarriorHamstringPatch
{
	private static void Prefix(Character __instance, HitData hit)
	{
		if (hit == null || __instance == null || __instance.m_nview == null) return;
		// Only the creature's owner applies the debuff, so it is added once and not on every
		// client.
		if (!__instance.m_nview.IsOwner()) return;

		if (__instance.IsPlayer() || __instance.IsDead() || !__instance.IsStaggering()) return;
		if (!Talents.Shared.PatchGuards.IsMeleeWeaponSkill(hit.m_skill)) return;

		// Any attacking player counts. Their talent values come from their own published ZDO.
		if (hit.GetAttacker() is not Player attacker) return;
		if (attacker == null || attacker.m_nview == null || !attacker.m_nview.IsValid()) return;

		var zdo = attacker.m_nview.GetZDO();
		if (zdo == null || !zdo.GetBool("warrior_hamstring")) return;

		var speedPct = zdo.GetFloat("warrior_hamstring_speed_pct");
		var armorPct = zdo.GetFloat("warrior_hamstring_armor_pct");
		if (speedPct <= 0f && armorPct <= 0f) return;

		// Speed travels as an integer item level (0.3 becomes 30), and the armour fraction travels
		// as the skill level.
		__instance.GetSEMan().AddStatusEffect(
			SE_Hamstrung.Hash,
			false,
			Mathf.RoundToInt(speedPct * 100f),
			armorPct);
	}
}
