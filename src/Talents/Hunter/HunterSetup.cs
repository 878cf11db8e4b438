/*
 * Registers the Hunter talent effects, status effects, replicated hand-VFX mappings and the mark
 * patch in one pass, guarded by a static flag so that calls after the first full run do nothing.
 */
using Talents.Shared;

namespace Talents.Hunter;

public static class HunterSetup
{
    private static bool _registered;

    public static void Register()
    {
        if (_registered) return;

        Effects.RangedKnockbackEffect.Register();
        Effects.BowDrawStaminaEffect.Register();

        // Talent status effects and replicated hand-VFX flags.
        SetupHelpers.RegisterStatusEffect<SE_HunterHitAndRun>(SE_HunterHitAndRun.EffectName);
        SetupHelpers.RegisterStatusEffect<Effects.SE_HunterStaggeringShot>("TT_Hunter_StaggeringShot");
        Effects.HunterStaggeringShotEffect.Register();
        // TalentHandVfx.Register appends to its mapping list without checking for duplicates, so
        // this guard is what keeps the two left-hand mappings from being added twice.
        TalentHandVfx.Register("hunter_staggering_shot_vfx_active", "vfx_hunter_staggering_shot", HandSlot.Left);
        TalentHandVfx.Register("hunter_staggering_shot_full_vfx_active", "vfx_hunter_staggering_shot_full", HandSlot.Left);
        SetupHelpers.RegisterStatusEffect<Effects.SE_HunterMarked>("TT_Hunter_Marked");
        SetupHelpers.RegisterStatusEffect<Effects.SE_HunterMarkStamina>("TT_Hunter_MarkStamina");
        HunterMarkPatch.Register();
        SetupHelpers.RegisterStatusEffect<Effects.SE_HunterPackLeader>("TT_Hunter_PackLeader");
        Effects.HunterPackLeaderEffect.Register();

        Effects.ExplosiveShotToggleEffect.Register();

        // The flag is set only after every registration returns, so an exception partway through
        // leaves it false and a later call starts again from the top.
        _registered = true;
    }
}
