/*
 * Cuts the local player's attack eitr cost by their spell eitr talent value, leaving zero or
 * negative costs as they are.
 */
using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Cultist.Patches {
  [HarmonyPatch(typeof(Attack), "GetAttackEitr", new[] { typeof(Character), typeof(ItemDrop.ItemData) })]
  public static class CultistSpellEitrCostPatch {
    private static void Postfix(Character character, ref float __result) {
      if (__result <= 0f) return;
      var player = character as Player;
      if (player == null || player != Player.m_localPlayer) return;
      __result = Cut(player, __result);
    }

    // A value of -0.25 turns 20 eitr into 15; at or below -1 the cost becomes zero.
    internal static float Cut(Player player, float cost) {
      float reduction = TalentRuntimeService.GetValue(player, "spell_eitr_cost_pct", 0f);
      return cost * Mathf.Max(0f, 1f + reduction);
    }
  }
}
