using Core;
using HarmonyLib;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Immediate Strike: a perfect shield block speeds the next attack, and shield parries cost no block stamina.
public static class WarriorRipostePatch
{
	public static float Bonus(Player player)
	{
		var effect = player.GetSEMan().GetStatusEffect(SE_WarriorRiposte.Hash) as SE_WarriorRiposte;
		// While the effect is still waiting for an attack, the bonus is 0. It applies only during
		// the attack started inside the window.
		return effect != null && effect.Active ? effect.AttackSpeedBonus : 0f;
	}

	// A shield with a parry bonus, raised within the parry window.
	private static bool IsShieldParry(Humanoid instance)
	{
		var blocker = instance.GetCurrentBlocker();
		// Shield only, with a parry bonus above 1, and the block raised less than 0.25 s ago. A
		// timer of -1 never counts.
		return blocker != null &&
		       blocker.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield &&
		       blocker.m_shared.m_timedBlockBonus > 1f &&
		       instance.m_blockTimer != -1f &&
		       instance.m_blockTimer < 0.25f;
	}

	public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
	{
		// Local player only: the bonus speeds the owner's own swings, applied on their client.
		if (instance is not Player player || player != Player.m_localPlayer) return;

		if (!TalentRuntimeService.HasTalent(player, "warrior_riposte")) return;
		if (!perfectParry) return;

		// A shield counts; two-handed weapons and bows deliberately do not.
		var blocker = instance.GetCurrentBlocker();
		// A perfect parry with a non-shield blocker grants nothing.
		if (blocker == null || blocker.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) return;

		player.GetSEMan().AddStatusEffect(SE_WarriorRiposte.Hash, true);
	}

	// With the talent, a shield parry costs no block stamina.
	[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyBlockStaminaUsage))]
	public static class FreeShieldParry
	{
		private static void Postfix(SEMan __instance, ref float staminaUse)
		{
			if (__instance.m_character is not Player player || player != Player.m_localPlayer) return;
			// Skipped when nothing would be spent.
			if (staminaUse <= 0f) return;
			if (!TalentRuntimeService.HasTalent(player, "warrior_riposte")) return;
			if (IsShieldParry(player)) staminaUse = 0f;
		}
	}
}
