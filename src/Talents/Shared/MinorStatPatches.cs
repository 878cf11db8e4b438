/*
 * Applies cached minor stat fractions to the player. Food health and stamina, maximum adrenaline
 * and maximum carry weight are each scaled by one plus their cached value. The two nested classes
 * are Harmony postfixes. The food method has no patch attribute and takes its player and values as
 * plain parameters.
 */
using System.Reflection.Emit;
using HarmonyLib;
using Core;

namespace Talents.Shared
{
    public static class MinorStatPatches
    {
        public static void OnPlayerGetTotalFoodValuePostfix(Player instance,
            ref float hp, ref float stamina)
        {
            // This path uses Get, while the two postfixes below use GetCached and return early
            // when it yields null.
            var runtime = TalentRuntimeService.Get(instance);
            hp *= 1f + runtime.Cache.GetFloat("hp_pct");
            stamina *= 1f + runtime.Cache.GetFloat("stamina_pct");
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxAdrenaline))]
        public static class AdrenalinePatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                // When GetCached yields null, the vanilla result is left untouched.
                var runtime = TalentRuntimeService.GetCached(__instance);
                if (runtime == null) return;

                // Example: an adrenaline_pct of -0.03 turns a maximum of 100 into 97. A sum below
                // -1 would make the product negative, which the clamp below prevents.
                __result *= 1f + runtime.Cache.GetFloat("adrenaline_pct");

                // Never let the result drop below zero.
                if (__result < 0f) __result = 0f;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
        public static class CarryWeightPatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                var runtime = TalentRuntimeService.GetCached(__instance);
                if (runtime == null) return;

                // Example: a carry_weight_pct of 0.02 turns 300 into 306. There is no clamp here.
                __result *= 1f + runtime.Cache.GetFloat("carry_weight_pct");
            }
        }
    }
}
