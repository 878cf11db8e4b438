/*
 * Registers every Valkyrie status effect under its string name and binds hand VFX prefabs to
 * status keys on the right hand. The _registered guard makes later calls return early. Lethal
 * Patience's own effect registration runs before its status effect is registered.
 */
using Talents.Shared;

namespace Talents.Valkyrie
{
    public static class ValkyrieSetup
    {
        /// <summary>
        /// This is set only after every call below finishes. An exception partway through leaves it
        /// false, so the next call runs all registrations again.
        /// </summary>
        private static bool _registered;

        public static void Register()
        {
            if (_registered) return;

            // These names must match the strings hashed elsewhere, for example
            // TT_Valkyrie_WeaponSwap and TT_Valkyrie_WeaponSwap_CD in ValkyrieWeaponSwapPatch.
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieWeaponSwap>("TT_Valkyrie_WeaponSwap");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieWeaponSwapCooldown>("TT_Valkyrie_WeaponSwap_CD");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieShadowDash>("TT_Valkyrie_ShadowDash");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieBattleRhythmStamina>("TT_Valkyrie_BattleRhythm_Stamina");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFeint>("TT_Valkyrie_Feint");
            // Each entry pairs an active-state key with a prefab name and the hand it attaches to.
            TalentHandVfx.Register("valkyrie_feint_vfx_active", "vfx_valkyrie_feint", HandSlot.Right);

            ValkyrieLethalPatienceEffect.Register();
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieLethalPatience>("TT_Valkyrie_LethalPatience");
            TalentHandVfx.Register("valkyrie_lethal_patience_charging_vfx_active", "vfx_valkyrie_lethal_patience_charging", HandSlot.Right);
            TalentHandVfx.Register("valkyrie_lethal_patience_glow1_vfx_active", "vfx_valkyrie_lethal_patience_glow1", HandSlot.Right);
            TalentHandVfx.Register("valkyrie_lethal_patience_glow2_vfx_active", "vfx_valkyrie_lethal_patience_glow2", HandSlot.Right);
            TalentHandVfx.Register("valkyrie_lethal_patience_glow3_vfx_active", "vfx_valkyrie_lethal_patience_glow3", HandSlot.Right);

            SetupHelpers.RegisterStatusEffect<SE_ValkyrieCrippled>("TT_Valkyrie_Crippled");
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFlow>("TT_Valkyrie_WeaponFlow");
            TalentHandVfx.Register("valkyrie_flow_vfx_active", "vfx_valkyrie_flow", HandSlot.Right);
            // The Flow cooldown is registered here, and ValkyrieWeaponFlowPatch checks for it by
            // hash before granting Flow again.
            SetupHelpers.RegisterStatusEffect<SE_ValkyrieFlowCooldown>("TT_Valkyrie_WeaponFlow_Cooldown");

            _registered = true;
        }
    }
}
