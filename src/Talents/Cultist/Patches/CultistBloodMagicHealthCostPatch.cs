/*
 * Scales the local player's attack health cost by their blood magic talent value and the Blood
 * Pact cost factor.
 */
using HarmonyLib;
using Talents.Cultist.Effects;
using Core;

namespace Talents.Cultist.Patches {
  [HarmonyPatch(typeof(Attack), "GetAttackHealth")]
  public static class CultistBloodMagicHealthCostPatch {
    private static void Postfix(Attack __instance, ref float __result) {
      if (__result <= 0f) return;
      var player = __instance.m_character as Player;
      if (player == null || player != Player.m_localPlayer) return;
      float reduce = TalentRuntimeService.GetValue(player, "blood_magic_health_cost_pct", 0f);
      // A value of -0.2 turns 10 health into 8 before Blood Pact applies; values below -1 clamp
      // the cost to zero.
      __result *= UnityEngine.Mathf.Max(0f, 1f + reduce) * BloodPactEffect.CostFactor(player);
    }
  }
}
