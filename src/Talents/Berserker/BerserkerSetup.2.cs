/*
 * Registers the berserker effect hooks and its three status effects under their names. _registered
 * makes every call after the first successful one do nothing.
 */
using Core;
using JetBrains.Annotations;
using Talents.Berserker.Effects;
using Talents.Shared;

namespace Talents.Berserker;

[PublicAPI]
public static class BerserkerSetup
{
    private static bool _registered;

    public static void Register()
    {
        if (_registered) return;

        AxeMasteryEffect.Register();
        TetherEffect.Register();

        SetupHelpers.RegisterStatusEffect<SE_BerserkerForgedInPain>("TT_Berserker_ForgedInPain");
        SetupHelpers.RegisterStatusEffect<SE_BerserkerDeferredPain>("TT_Berserker_DeferredPain");
        SetupHelpers.RegisterStatusEffect<SE_BerserkerOverwhelmProc>("TT_Berserker_Overwhelm_Proc");
        // Set only after every registration has run, so a call that fails partway leaves the guard
        // open and a later call retries everything.
        _registered = true;
    }
}
