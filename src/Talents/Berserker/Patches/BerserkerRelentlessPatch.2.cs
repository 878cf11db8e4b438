using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Berserker.Patches;

/// <summary>
/// When an adrenaline gain leaves the local player's adrenaline at or below 0.01, adds back 5% plus
/// the talent percentage of max adrenaline.
/// </summary>
public static class BerserkerRelentlessPatch {
    [HarmonyPatch(typeof(Player), "AddAdrenaline")]
    public static class AdrenalineReturnPatch {
        private static void Postfix(Player __instance, float v) {
            if (v <= 0f) return; // only react to gains
            if (__instance != Player.m_localPlayer) return;
            if (__instance.GetAdrenaline() > 0.01f) return; // adrenaline must be (near) empty

            TalentRuntime? runtime = Core.TalentRuntimeService.GetCached(__instance);
            if (runtime == null) return;
            if (!runtime.Cache.HasFlag("berserker_blood_pact")) return;

            float pct = runtime.Cache.GetFloat("berserker_blood_pact_return_pct", 0f);
            if (pct <= 0f) return;

            // Example: max 100 and pct 0.1 add 15. This call re-enters the postfix, which normally
            // stops at the emptiness check because adrenaline is now above 0.01.
            __instance.AddAdrenaline(__instance.GetMaxAdrenaline() * (0.05f + pct));
        }
    }
}
