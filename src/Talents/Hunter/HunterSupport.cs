/*
 * Decides by chance whether a Hunter's shot keeps its ammunition, using the rate in the player's
 * talent cache, and registers the Hunter talent effects and their status effect once per process.
 */
using HarmonyLib;
using Jotunn.Managers;
using Core;
using UnityEngine;
using SE_HunterHitAndRun = Talents.Hunter.SE_HunterHitAndRun;

namespace Talents.Hunter
{
    internal static class HunterQuiverEconomy
    {
        public static bool TryRollSave(Player player)
        {
            TalentRuntime runtime = TalentRuntimeService.Get(player);
            if (runtime == null)
                return false;
            // The cached rate is clamped to 0..1, so a rate of 1.3 always saves ammunition, a
            // negative rate never does, and 0.25 saves about one shot in four.
            float chance = Mathf.Clamp01(runtime.Cache.GetFloat("quiver_economy_chance", 0f));
            return chance > 0f && Random.value < chance;
        }
    }

    public static class HunterSetup
    {
        private static bool _registered;

        public static void Register()
        {
            // The flag is set only after every registration call has returned, so if one of them
            // throws, the next call runs the whole sequence again.
            if (_registered) return;
            Effects.DeadeyeEffect.Register();
            Effects.HeavyDrawEffect.Register();
            Effects.QuickshotEffect.Register();
            Shared.SetupHelpers.RegisterStatusEffect<SE_HunterHitAndRun>(SE_HunterHitAndRun.EffectName);
            Effects.ExplosiveShotToggleEffect.Register();
            _registered = true;
        }
    }
}
