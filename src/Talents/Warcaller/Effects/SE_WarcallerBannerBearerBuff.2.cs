/*
 * Armour buff for the Banner Bearer stance. BannerBearerEffect re-adds it each update with
 * resetTime true and its amplify percentage as the level while the shield condition holds.
 * SetLevel copies that level into the armour multiplier. Setup and Stop mark it active and
 * inactive on the health bar.
 */
using Core;
using Integration;
using Jotunn.Managers;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    // =======================================================================
    // Banner Bearer's player buff — refreshed each tick by BannerBearerEffect
    // while the equipment condition holds; its level sets the armour
    // multiplier.
    // =======================================================================
    public class SE_WarcallerBannerBearerBuff : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_BannerBearer_Buff";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "";
            m_tooltip = "";
            // The short ttl means the buff runs out about 2s after BannerBearerEffect stops
            // refreshing it.
            m_ttl = 2f;
            m_icon = IconRegistry.Get("warcaller.banner_bearer");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop()
        {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The level is used as it stands: an AmplifyPct of 0.25 gives an armour multiplier of
            // 0.25.
            m_armorMultiplier = skillLevel;
        }
    }
}
