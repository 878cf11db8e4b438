/*
 * Registers each Warcaller status effect by name, binds the Storm Lord hand VFX to the right hand,
 * then registers the talent effects and the chain lightning patch. A static flag makes repeated
 * calls do nothing.
 */
using Talents.Shared;
using Talents.Warcaller.Effects;
using Talents.Warcaller.Patches;

namespace Talents.Warcaller {
    public static class WarcallerSetup {
        private static bool _registered;

        public static void Register() {
            if (_registered)
                return;

            SetupHelpers.RegisterStatusEffect<SE_WarcallerChainLightning>("TT_Warcaller_ChainLightning");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerMarchBuff>("TT_Warcaller_MarchBuff");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerLifeline>("TT_Warcaller_Lifeline");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerFrostEmperorAura>("TT_Warcaller_FrostEmperor_Aura");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerFrostEmperor>("TT_Warcaller_FrostEmperor");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerStormLord>("TT_Warcaller_StormLord_Overcharge");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerStormLordBolt>("TT_Warcaller_StormLord_Bolt");
            // Binds the flag key switched through TalentHandVfx to the vfx_warcaller_storm_lord
            // prefab on the right hand.
            TalentHandVfx.Register("warcaller_storm_lord_vfx_active", "vfx_warcaller_storm_lord", HandSlot.Right);
            SetupHelpers.RegisterStatusEffect<SE_WarcallerBannerBearerBuff>("TT_Warcaller_BannerBearer_Buff");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerDemoralize>("TT_Warcaller_Demoralize");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerSeafarerCurrents>("TT_Warcaller_SeafarerCurrents");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerSeafarerSeaborn>("TT_Warcaller_SeafarerSeaborn");

            BannerBearerEffect.Register();
            BattleMarchEffect.Register();
            LifelineEffect.Register();
            RaiseDeadEffect.Register();
            FrostEmperorEffect.Register();
            SeafarerWetSpeedEffect.Register();

            WarcallerChainLightningPatch.Register();

            // The flag is set only after every step finishes, so if a step throws, a later call
            // runs the whole sequence again, including steps that already succeeded.
            _registered = true;
        }
    }
}
