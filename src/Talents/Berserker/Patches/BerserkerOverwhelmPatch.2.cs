using HarmonyLib;
using Core;
using Talents.Berserker.Effects;
using UnityEngine;

namespace Talents.Berserker.Patches;

public static class BerserkerOverwhelmPatch {
    /// <summary>
    /// On the last level of a real attack chain, adds a flat amount to the hit's stagger
    /// multiplier.
    /// </summary>
    public static void OnCharacterDamagePrefix(HitData hit) {
        if (hit.GetAttacker() is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_overwhelm")) return;

        Attack currentAttack = ((Humanoid)player).m_currentAttack;
        if (currentAttack == null) return;

        int numberOfLevels = currentAttack.m_attackChainLevels;
        if (numberOfLevels < 2) return; // no real chain (non-chaining weapon) — never change stagger for it.
        if (currentAttack.m_currentAttackCainLevel != numberOfLevels - 1) return; // only the final chain level.

        float staggerPct = runtime.Cache.GetFloat("berserker_overwhelm_stagger_pct", 0f);
        hit.m_staggerMultiplier += staggerPct;
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    public static class StaggerHealPatch {
        /// <summary>
        /// __state carries the pre-hit stagger status from the prefix to the postfix.
        /// </summary>
        private static void Prefix(Character __instance, out bool __state) {
            // Capture whether the target was already staggering before this hit,
            // so a hit that itself crosses the stagger threshold doesn't immediately proc the heal.
            __state = __instance.IsStaggering();
        }

        /// <summary>
        /// __result true means this hit caused a stagger. The heal goes to the attacker, gated by a
        /// ZDO flag so it also works when the attacker's talents are not cached locally.
        /// </summary>
        private static void Postfix(bool __result, HitData hit, bool __state) {
            if (!__result) return;
            if (hit == null) return;
            if (__state) return; // already staggered before this hit ⇒ only the fresh stun grants the heal.

            if (hit.GetAttacker() is not Player player) return;

            ZDO? zdo = ZDOMan.instance.GetZDO(hit.m_attacker);
            if (zdo == null || !zdo.GetBool("berserker_overwhelm", false))
                return;

            ((Character)player).GetSEMan().AddStatusEffect(SE_BerserkerOverwhelmProc.Hash, true);
        }
    }
}
