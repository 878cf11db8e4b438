/*
 * Scales down the push force on the local player when the cached knockback stat is negative: -0.4
 * leaves 60% of the force, and -1 or lower removes it all.
 */
using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Resolute: cuts incoming pushback on the local player.
[HarmonyPatch(typeof(Character), nameof(Character.ApplyPushback), typeof(Vector3), typeof(float))]
public static class WarriorKnockbackResistancePatch
{
	private static void Prefix(Character __instance, ref float pushForce)
	{
		if (__instance != Player.m_localPlayer) return;
		if (pushForce == 0f) return;

		var reduction = TalentRuntimeService.GetCached(__instance as Player)?.Cache.GetFloat("knockback_taken_pct", 0) ?? 0f;
		if (reduction >= 0f) return;

		pushForce *= 1f + Mathf.Max(-1f, reduction);
	}
}
