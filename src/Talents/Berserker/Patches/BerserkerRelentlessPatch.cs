/*
 * A Player.AddAdrenaline postfix for the local player with berserker_blood_pact. When a positive
 * gain leaves adrenaline at 0.01 or below, it refills a share of max adrenaline.
 */
using Core;
using HarmonyLib;

namespace Talents.Berserker.Patches;

public static class BerserkerRelentlessPatch
{
    [HarmonyPatch(typeof(Player), nameof(Player.AddAdrenaline))]
    public static class AdrenalineReturnPatch
    {
        private static void Postfix(Player __instance, float v)
        {
            if (v <= 0f)
                return;

            if (__instance != Player.m_localPlayer)
                return;

            if (__instance.GetAdrenaline() > 0.01f)
                return;

            var talent = TalentRuntimeService.GetCached(__instance);
            if (talent == null || !talent.Cache.HasFlag("berserker_blood_pact"))
                return;

            var returnPct = talent.Cache.GetFloat("berserker_blood_pact_return_pct", 0f);
            if (returnPct <= 0f)
                return;

            var returnAmount = __instance.GetMaxAdrenaline() * returnPct;
            // This nested AddAdrenaline call runs the postfix again. Adrenaline is then normally
            // above 0.01, so the refill does not repeat.
            __instance.AddAdrenaline(returnAmount);
        }
    }
}
