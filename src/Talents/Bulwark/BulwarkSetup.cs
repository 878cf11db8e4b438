/*
 * Registers the Bulwark talent's effect handlers and status effects with the shared setup helpers,
 * in a single pass. A static flag makes every call after the first successful one return at once.
 */
using Talents.Bulwark.Effects;
using Talents.Shared;

namespace Talents.Bulwark
{
    public static class BulwarkSetup
    {
        /// <summary>
        /// Set only after every registration below has run, so if one of them throws the flag stays
        /// false and the next call starts the whole sequence again.
        /// </summary>
        private static bool _registered;

        // Registers every Bulwark effect and status effect, once.
        public static void Register()
        {
            if (_registered)
                return;

            BulwarksEdgeEffect.Register();

            SetupHelpers.RegisterStatusEffect<SE_BulwarkWarden>("TT_Bulwark_Warden");
            SetupHelpers.RegisterStatusEffect<SE_BulwarkWardenCooldown>("TT_Bulwark_Warden_CD");
            SetupHelpers.RegisterStatusEffect<SE_BulwarkShieldCharge>("TT_Bulwark_ShieldCharge");
            SetupHelpers.RegisterStatusEffect<SE_BulwarkShieldChargeCooldown>("TT_Bulwark_ShieldCharge_CD");
            // Battle Hardened is registered under the status class's own EffectName constant,
            // while the other status effects use literal ids.
            SetupHelpers.RegisterStatusEffect<SE_BulwarkBattleHardened>(SE_BulwarkBattleHardened.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_BulwarkIronSkin>("TT_Bulwark_IronSkin");
            BulwarkIronSkinEffect.Register();

            SetupHelpers.RegisterStatusEffect<SE_BulwarkRampart>("TT_Bulwark_Rampart");
            SetupHelpers.RegisterStatusEffect<SE_BulwarkRampartCooldown>("TT_Bulwark_Rampart_CD");
            BulwarkRampartEffect.Register();

            SetupHelpers.RegisterStatusEffect<SE_BulwarkSwornShieldAlly>("TT_Bulwark_SwornShieldAlly");
            BulwarkSwornShieldEffect.Register();
            BulwarkSwornShieldPatch.Register();

            _registered = true;
        }
    }
}
