using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Iron Will: reduces the equipment movement speed penalty of the local player.
[HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentMovementModifier))]
public static class WarriorEquipmentSpeedPenaltyPatch
{
	private static void Postfix(Player __instance, ref float __result)
	{
		if (__instance != Player.m_localPlayer) return;
		// Only penalties are reduced; a zero or positive modifier passes through.
		if (__result >= 0f) return;

		var reduction = TalentRuntimeService.GetCached(__instance)?.Cache.GetFloat("equipment_speed_penalty_pct", 0) ?? 0f;
		if (reduction >= 0f) return;

		// Worked example: -0.1 with -0.4 gives -0.06. Clamping at -1 removes the penalty but never
		// turns it into a bonus.
		__result *= 1f + Mathf.Max(-1f, reduction);
	}
}
