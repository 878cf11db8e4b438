/*
 * One entry point registers every Valkyrie status effect, the talent-gated hand VFX and the
 * per-frame passive hooks. The status effect names given here must match the strings the patches
 * and effects hash to look them up. The static flag makes repeat calls do nothing.
 */
using Talents.Shared;

namespace Talents.Valkyrie
{
    // Registers Valkyrie status effects, hand-bone VFX and passive effects.
    public static class ValkyrieSetup
    {
        private static bool _registered;

        public static void Register()
        {
            // This guard stops a second call from registering effects, VFX and passive callbacks
            // again.
            if (_registered) return;

            // Both weapon swap names come from the class constants. That keeps them in step with
            // the hashes used by the swap patch and the cooldown chain.
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieWeaponSwap>(SE_ValkyrieWeaponSwap.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieWeaponSwapCooldown>(SE_ValkyrieWeaponSwapCooldown.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieShadowDash>("TT_Valkyrie_ShadowDash");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieBattleRhythmStamina>("TT_Valkyrie_BattleRhythm_Stamina");

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFeint>("TT_Valkyrie_Feint");
            // The first string is the key that turns the VFX on, and the second is the effect to
            // show on the right hand.
            TalentHandVfx.Register(
                "valkyrie_feint_vfx_active",
                "vfx_valkyrie_feint",
                HandSlot.Right);

            // These calls hook sync and update callbacks into the talent passives, so the ramp,
            // Peak Condition and evasion logic run each frame.
            ValkyrieLethalPatienceEffect.Register();
            EvasionToggleEffect.Register();
            ValkyriePeakConditionEffect.Register();
            SetupHelpers.RegisterStatusEffect<SE_ValkyriePeakCondition>("TT_Valkyrie_PeakCondition");

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieLethalPatience>("TT_Valkyrie_LethalPatience");
            TalentHandVfx.Register(
                "valkyrie_lethal_patience_charging_vfx_active",
                "vfx_valkyrie_lethal_patience_charging",
                HandSlot.Right);

            // The three glow stages are separate entries, each with its own active key.
            TalentHandVfx.Register(
                "valkyrie_lethal_patience_glow1_vfx_active",
                "vfx_valkyrie_lethal_patience_glow1",
                HandSlot.Right);
            TalentHandVfx.Register(
                "valkyrie_lethal_patience_glow2_vfx_active",
                "vfx_valkyrie_lethal_patience_glow2",
                HandSlot.Right);
            TalentHandVfx.Register(
                "valkyrie_lethal_patience_glow3_vfx_active",
                "vfx_valkyrie_lethal_patience_glow3",
                HandSlot.Right);

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieCrippled>("TT_Valkyrie_Crippled");

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFlow>("TT_Valkyrie_WeaponFlow");
            TalentHandVfx.Register(
                "valkyrie_flow_vfx_active",
                "vfx_valkyrie_flow",
                HandSlot.Right);

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFlowCooldown>("TT_Valkyrie_WeaponFlow_Cooldown");

            // The flag is set only after every registration above has finished.
            _registered = true;
        }
    }
}
