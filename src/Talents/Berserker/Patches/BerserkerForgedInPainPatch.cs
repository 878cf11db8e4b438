/*
 * Three hooks share the Apex condition: the flag is set, the player is local, and health is below
 * HpThreshold. The ApplyDamage dispatch cuts incoming damage, a Character.AddStaggerDamage prefix
 * blocks stagger, and a Character.SetHealth postfix adds the Forged in Pain effect. That effect
 * removes itself once the condition no longer holds.
 */
using Core;
using HarmonyLib;
using Talents.Berserker.Effects;

namespace Talents.Berserker.Patches;

// Apex: below the health threshold the local player takes reduced damage, cannot be
// staggered, and shows the Forged in Pain status effect.
public static class BerserkerForgedInPainPatch
{
    internal const float HpThreshold = 0.3f;

    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
    {
        if (instance is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_apex"))
            return;

        if (player.GetHealthPercentage() >= HpThreshold)
            return;

        var drPct = talent.Cache.GetFloat("berserker_apex_dr_pct", 0f);
        if (drPct <= 0f)
            return;

        // For example, a drPct of 0.25 scales the incoming hit by 0.75.
        hit.ApplyModifier(1f - drPct);
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    public static class NoStaggerPatch
    {
        /// <summary>
        /// Returning false skips the game method. __result = false reports to the caller that no
        /// stagger was added.
        /// </summary>
        private static bool Prefix(Character __instance, HitData hit, ref bool __result)
        {
            if (__instance is not Player player || player != Player.m_localPlayer)
                return true;

            var talent = TalentRuntimeService.GetCached(player);
            if (talent == null || !talent.Cache.HasFlag("berserker_apex"))
                return true;

            if (player.GetHealthPercentage() >= HpThreshold)
                return true;

            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "SetHealth")]
    public static class RageVisualPatch
    {
        /// <summary>
        /// This runs on every health change, so the health drop that crosses the threshold is where
        /// the effect gets added.
        /// </summary>
        private static void Postfix(Character __instance)
        {
            if (__instance is not Player player)
                return;

            if (player != Player.m_localPlayer)
                return;

            var talent = TalentRuntimeService.GetCached(player);
            if (talent == null || !talent.Cache.HasFlag("berserker_apex"))
                return;

            if (player.GetHealthPercentage() >= BerserkerForgedInPainPatch.HpThreshold)
                return;

            // The effect is added only if it is not already present, so further health changes
            // below the threshold do not add it again.
            if (player.GetSEMan().HaveStatusEffect(SE_BerserkerForgedInPain.Hash))
                return;

            player.GetSEMan().AddStatusEffect(SE_BerserkerForgedInPain.Hash);
        }
    }
}
