/*
 * Registers the Warcaller talent's status effect types under their string names, adds one
 * right-hand VFX entry for Storm Lord, then calls each Warcaller effect class's own Register. A
 * one-shot flag guards the whole sequence.
 */
using Talents.Shared;
using Talents.Warcaller.Effects;

namespace Talents.Warcaller
{
    public static class WarcallerSetup
    {
        /// <summary>
        /// This flag is set only after every step below returns. Repeat calls do nothing, but a
        /// call that throws partway leaves it false, so a later call runs all steps again.
        /// </summary>
        private static bool _registered;

        public static void Register()
        {
            if (_registered) return;

            SetupHelpers.RegisterStatusEffect<SE_WarcallerChainLightning>("TT_Warcaller_ChainLightning");

            SetupHelpers.RegisterStatusEffect<SE_WarcallerMarchBuff>("TT_Warcaller_MarchBuff");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerWarbandBuff>("TT_Warcaller_Warband");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerLifeline>("TT_Warcaller_Lifeline");

            SetupHelpers.RegisterStatusEffect<SE_WarcallerFrostEmperorAura>("TT_Warcaller_FrostEmperor_Aura");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerFrostEmperor>("TT_Warcaller_FrostEmperor");

            SetupHelpers.RegisterStatusEffect<SE_WarcallerStormLord>("TT_Warcaller_StormLord_Overcharge");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerStormLordBolt>("TT_Warcaller_StormLord_Bolt");
            // Storm Lord is the only talent here with a hand VFX registration, and it is bound to
            // the right hand slot.
            TalentHandVfx.Register("warcaller_storm_lord_vfx_active", "vfx_warcaller_storm_lord", HandSlot.Right);

            SetupHelpers.RegisterStatusEffect<SE_WarcallerBannerBearerBuff>("TT_Warcaller_BannerBearer_Buff");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerDemoralize>("TT_Warcaller_Demoralize");

            SetupHelpers.RegisterStatusEffect<SE_WarcallerSeafarerCurrents>("TT_Warcaller_SeafarerCurrents");
            SetupHelpers.RegisterStatusEffect<SE_WarcallerSeafarerSeaborn>("TT_Warcaller_SeafarerSeaborn");

            // The effect classes register only after every status effect type above has been
            // registered under its name.
            BannerBearerEffect.Register();
            BattleMarchEffect.Register();
            WarbandEffect.Register();
            LifelineEffect.Register();
            RaiseDeadEffect.Register();
            FrostEmperorEffect.Register();
            SeafarerWetSpeedEffect.Register();

            _registered = true;
        }
    }
}
