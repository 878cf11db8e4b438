/*
 * Overwhelm works in two parts. The damage prefix raises stagger on the last hit of the local
 * player's combo chain. An AddStaggerDamage patch then gives the attacker the Overwhelm heal
 * effect when a hit newly staggers its target.
 */
using Core;
using HarmonyLib;
using Talents.Berserker.Effects;

namespace Talents.Berserker.Patches;

public static class BerserkerOverwhelmPatch
{
    public static void OnCharacterDamagePrefix(HitData hit)
    {
        if (hit.GetAttacker() is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_overwhelm"))
            return;

        var attack = player.m_currentAttack;
        if (attack == null)
            return;

        // With three chain levels, only the hit at chain level 2 qualifies; attacks with a single
        // level are skipped.
        var maxChain = attack.m_attackChainLevels;
        if (maxChain < 2)
            return;

        // Only the final hit of a combo chain gets the stagger bonus.
        if (attack.m_currentAttackCainLevel != maxChain - 1)
            return;

        // The value is added, not multiplied: 0.5 turns a 1.0 multiplier into 1.5.
        hit.m_staggerMultiplier += talent.Cache.GetFloat("berserker_overwhelm_stagger_pct", 0f);
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    public static class StaggerHealPatch
    {
        private static void Prefix(Character __instance, out bool __state)
        {
            // __state records whether the target was already staggering, so Postfix only acts on a
            // fresh stagger.
            __state = __instance.IsStaggering();
        }

        private static void Postfix(bool __result, HitData hit, bool __state)
        {
            if (!__result || hit == null) return;
            if (__state) return;

            if (hit.GetAttacker() is not Player player) return;

            var attackZdo = ZDOMan.instance.GetZDO(hit.m_attacker);
            // The talent is checked through the attacker's ZDO flag, not the local cache.
            // SE_BerserkerOverwhelmProc.CanAdd still refuses anyone but the local player holding
            // the talent.
            if (attackZdo == null || !attackZdo.GetBool("berserker_overwhelm", false)) return;

            player.GetSEMan().AddStatusEffect(SE_BerserkerOverwhelmProc.Hash, true);
        }
    }
}
