/*
 * Cuts the local player's equipment wear by a saved fraction taken from the talent cache. For
 * one-off wear, a prefix records the item's durability, the game method runs, and a finalizer or
 * postfix hands back the saved share of what was lost. Continuous drain instead has its time step
 * shortened. Block wear keeps its state in static fields, so the block prefix must run before the
 * block postfix.
 */
using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Reduced equipment wear: the wear still runs and is measured, then the saved fraction is handed back.
public static class WarriorDurabilityPatch
{
	private static ItemDrop.ItemData _blocker;
	private static float _blockerBefore = -1f;

	private static float Saving(Character character)
	{
		if (character == null || character != Player.m_localPlayer) return 0f;

		// The cached stat is negative for a saving, so -0.3 becomes 0.3, and any positive value
		// clamps to 0, meaning no saving.
		return Mathf.Clamp01(-(TalentRuntimeService.GetCached(Player.m_localPlayer)?.Cache.GetFloat("durability_loss_pct", 0) ?? 0));
	}

	private static float Before(ItemDrop.ItemData item, float saving, bool armor = false)
	{
		// A result of -1 marks an item that will not be restored: there is no saving, no item, or
		// a non-armour item that does not use durability.
		return saving <= 0f || item == null || !armor && !item.m_shared.m_useDurability ? -1f : item.m_durability;
	}

	private static void GiveBack(ItemDrop.ItemData item, float before, float saving)
	{
		if (item == null || before < 0f) return;

		var lost = before - item.m_durability;
		if (lost <= 0f) return;

		// With 100 before, 90 after and a saving of 0.3, the item gets back 3 and ends at 93,
		// never above its maximum.
		item.m_durability = Mathf.Min(item.GetMaxDurability(), item.m_durability + lost * saving);
	}

	// The one hit wear that needs a prefix: the shield is resolved into locals inside BlockAttack and never kept.
	public static void OnHumanoidBlockAttackPrefix(Humanoid instance)
	{
		_blocker = null;
		_blockerBefore = -1f;
		var saving = Saving(instance);
		if (saving <= 0f) return;

		_blocker = instance.GetCurrentBlocker();
		_blockerBefore = Before(_blocker, saving);
	}

	public static void OnHumanoidBlockAttackPostfix(Humanoid instance)
	{
		if (_blocker != null) GiveBack(_blocker, _blockerBefore, Saving(instance));

		_blocker = null;
	}

	[HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
	public static class AttackWear
	{
		private static void Prefix(Attack __instance, out float __state)
		{
			__state = Before(__instance.m_weapon, Saving(__instance.m_character));
		}

		/// <summary>
		/// A finalizer runs even when the method throws, so wear that was measured is still handed
		/// back.
		/// </summary>
		private static void Finalizer(Attack __instance, float __state)
		{
			GiveBack(__instance.m_weapon, __state, Saving(__instance.m_character));
		}
	}

	[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
	public static class PlacementWear
	{
		private static void Prefix(Player __instance, out (ItemDrop.ItemData, float) __state)
		{
			var tool = __instance.GetRightItem();
			__state = (tool, Before(tool, Saving(__instance)));
		}

		private static void Finalizer(Player __instance, (ItemDrop.ItemData, float) __state)
		{
			GiveBack(__state.Item1, __state.Item2, Saving(__instance));
		}
	}

	[HarmonyPatch(typeof(Player), "DamageArmorDurability")]
	public static class ArmorWear
	{
		// The four armour slots are read before the damage lands
		private static void Prefix(Player __instance, out (float, float, float, float) __state)
		{
			var saving = Saving(__instance);
			__state = (
				Before(__instance.m_chestItem, saving, true),
				Before(__instance.m_legItem, saving, true),
				Before(__instance.m_helmetItem, saving, true),
				Before(__instance.m_shoulderItem, saving, true));
		}

		private static void Finalizer(Player __instance, (float, float, float, float) __state)
		{
			var saving = Saving(__instance);
			GiveBack(__instance.m_chestItem, __state.Item1, saving);
			GiveBack(__instance.m_legItem, __state.Item2, saving);
			GiveBack(__instance.m_helmetItem, __state.Item3, saving);
			GiveBack(__instance.m_shoulderItem, __state.Item4, saving);
		}
	}

	// Continuous drain of equipped items is shortened by the saved fraction.
	[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DrainEquipedItemDurability))]
	public static class DrainWear
	{
		private static void Prefix(Humanoid __instance, ref float dt)
		{
			// A saving of 0.25 makes the drain see only three quarters of the elapsed time.
			dt *= 1f - Saving(__instance);
		}
	}
}
