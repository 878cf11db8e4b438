using HarmonyLib;
using Core;
using Talents.Berserker.Effects;
using UnityEngine;

namespace Talents.Berserker.Patches;

/// <summary>
/// Ties three effects to the berserker_apex flag while the local player is below 30% health.
/// Incoming damage in ApplyDamage is cut by the talent's percentage. AddStaggerDamage is blocked so
/// no stagger builds. Each SetHealth adds the Forged in Pain status effect if it is missing. That
/// effect ends itself through IsDone once health recovers or the flag is gone, so nothing here
/// removes it.
/// </summary>
public static class BerserkerForgedInPainPatch {
    internal const float HpThreshold = 0.30f;

    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit) {
        if (instance is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_apex")) return;
        // Health is read before this hit's damage is applied, so the hit that drops the player
        // below the threshold is not reduced.
        if (((Character)player).GetHealthPercentage() >= HpThreshold) return;

        float drPct = runtime.Cache.GetFloat("berserker_apex_dr_pct", 0f);
        if (drPct <= 0f) return;

        // Example: drPct 0.2 scales a 50 damage hit to 40. The drain ticks from Deferred Pain also
        // pass through here.
        hit.ApplyModifier(1f - drPct);
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    public static class NoStaggerPatch {
        private static bool Prefix(Character __instance, HitData hit, ref bool __result) {
            if (__instance is not Player player || player != Player.m_localPlayer)
                return true;

            TalentRuntime? runtime = Core.TalentRuntimeService.GetCached(player);
            if (runtime == null || !runtime.Cache.HasFlag("berserker_apex"))
                return true;

            if (((Character)player).GetHealthPercentage() >= HpThreshold)
                return true;

            // Setting __result to false and returning false skips vanilla AddStaggerDamage and
            // reports to the caller that no stagger was added.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "SetHealth")]
    public static class RageVisualPatch {
        private static void Postfix(Character __instance) {
            if (__instance is not Player player) return;
            if (player != Player.m_localPlayer) return;

            TalentRuntime? runtime = Core.TalentRuntimeService.GetCached(player);

            if (runtime == null || !runtime.Cache.HasFlag("berserker_apex"))
                return;

            if (((Character)player).GetHealthPercentage() >= HpThreshold)
                return;

            SEMan seMan = ((Character)player).GetSEMan();

            // SetHealth runs often, so an effect that is already active is left alone rather than
            // re-added.
            if (seMan.HaveStatusEffect(SE_BerserkerForgedInPain.Hash))
                return;

            seMan.AddStatusEffect(SE_BerserkerForgedInPain.Hash);
        }
    }
}
