/*
 * Registers the cultist's status effects by name, then has three patch classes and seven effect
 * classes register themselves. A static flag turns every later Register call into a no-op. The
 * flag is set only after every call returns, so if one throws, the next Register call starts again
 * from the first status effect. RegisterAnimationSpeed has no guard and is called separately.
 */
using Core;
using HarmonyLib;
using Talents.Shared;

namespace Talents.Cultist
{
    // Registers the cultist's custom status effects, patches and talent effects with the game.
    public static class CultistSetup
    {
        /// <summary>
        /// Set only at the end of Register, so a partly finished run does not count as registered.
        /// </summary>
        private static bool _registered;

        public static void Register()
        {
            // Repeat calls return here, so no status effect, patch or effect is registered twice.
            if (_registered) return;

            // Each effect type is paired with a string name under which it is registered.
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistChilled>("TT_Cultist_Chilled");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistFrozen>("TT_Cultist_Frozen");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistCorroded>("TT_Cultist_Corroded");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistSoulHarvest>("TT_Cultist_SoulHarvest");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistBlinkCooldown>("TT_Cultist_Blink_CD");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistBloodReturn>("TT_Cultist_BloodReturn");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistBloodMend>("TT_Cultist_BloodMend");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistBlinkWard>("TT_Cultist_BlinkWard");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistCleansing>("TT_Cultist_Cleansing");
            SetupHelpers.RegisterStatusEffect<Effects.SE_CultistHordeHaste>("TT_Cultist_HordeHaste");

            Patches.ElementalMasteryPatch.Register();
            Patches.ElementalReactionsPatch.Register();
            Patches.SoulHarvestPatch.Register();
            Effects.SpellguardEffect.Register();
            Effects.BloodPactEffect.Register();
            Effects.HordeEffect.Register();
            Effects.NimbleHandsEffect.Register();
            Effects.ChainBlinkEffect.Register();
            Effects.EitrArsenalEffect.Register();
            Effects.CleansingAuraEffect.Register();

            // Reached only when every registration above returned without throwing.
            _registered = true;
        }

        /// <summary>
        /// Has no guard, so each call repeats both animation-speed registrations.
        /// </summary>
        public static void RegisterAnimationSpeed()
        {
            Patches.ElementalMasteryPatch.RegisterAnimationSpeed();
            Effects.HordeEffect.RegisterAnimationSpeed();
        }
    }
}
