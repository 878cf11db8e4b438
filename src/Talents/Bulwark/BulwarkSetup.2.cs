/*
 * Registers Bulwark's Edge and the Bulwark status effect types; the flag makes any repeat call do
 * nothing.
 */
using Core;
using Talents.Bulwark.Effects;
using Talents.Shared;

namespace Talents.Bulwark {
    public static class BulwarkSetup {
        static bool _registered;

        public static void Register() {
            if (_registered) return;
            BulwarksEdgeEffect.Register();
            SetupHelpers.RegisterStatusEffect<SE_BulwarkWarden>(SE_BulwarkWarden.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_BulwarkWardenCooldown>(SE_BulwarkWardenCooldown.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_BulwarkShieldCharge>(SE_BulwarkShieldCharge.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_BulwarkShieldChargeCooldown>(SE_BulwarkShieldChargeCooldown.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_BulwarkBattleHardened>(SE_BulwarkBattleHardened.EffectName);
            // Set only after every registration call has returned, so an exception partway through
            // leaves the flag false and a later call retries all of them.
            _registered = true;
        }
    }
}
