/*
 * Registers the Berserker talent tree's three effects and four custom status effects, each status
 * effect under its own name, once per session; the static flag turns every later call to Register
 * into a no-op.
 */
using BepInEx;
using Core;
using Talents.Berserker.Effects;
using Talents.Shared;
using Integration;

namespace Talents.Berserker
{
    /// <summary>
    /// Registers the Berserker tree's effects and status effects.
    /// </summary>
    public static class BerserkerSetup
    {
        private static bool _registered;

        public static void Register()
        {
            // The flag is set only after every registration has returned, so if one of them
            // throws, a later call runs all of them again.
            if (_registered) return;
            AxeMasteryEffect.Register();
            MeleeKnockbackEffect.Register();
            MeleeStaminaEffect.Register();

            // Each name given here is the name that code elsewhere must use to look up or apply
            // the effect.
            SetupHelpers.RegisterStatusEffect<SE_BerserkerForgedInPain>("TT_Berserker_ForgedInPain");
            SetupHelpers.RegisterStatusEffect<SE_BerserkerDeferredPain>("TT_Berserker_DeferredPain");
            SetupHelpers.RegisterStatusEffect<SE_BerserkerOverwhelmProc>("TT_Berserker_Overwhelm_Proc");
            SetupHelpers.RegisterStatusEffect<SE_BerserkerRampage>("TT_Berserker_Rampage");
            _registered = true;
        }
    }
}
