/*
 * Harmony prefix on Character.RPC_Damage that reduces ranged hits on a local player who has the
 * Pavise talent by the talent percentage, before the damage is applied.
 */
using HarmonyLib;
using Core;

namespace Talents.Bulwark {
    public static class BulwarkPavisePatch {
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        public static class PaviseRangedReductionPatch {
            static void Prefix(Character __instance, HitData hit) {
                if (__instance != Player.m_localPlayer) return;
                if (!hit.m_ranged) return;
                var runtime = TalentRuntimeService.GetCached(__instance as Player);
                if (runtime == null || !runtime.Cache.HasFlag("bulwark_pavise")) return;
                var reductionPct = runtime.Cache.GetFloat("bulwark_pavise_pct", 0f);
                // Example: a percentage of 0.3 scales every damage type in the hit by 0.7.
                hit.ApplyModifier(1f - reductionPct);
            }
        }
    }
}
