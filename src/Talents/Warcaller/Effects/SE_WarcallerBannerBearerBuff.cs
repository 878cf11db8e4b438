/*
 * Banner Bearer armor buff: a 2s effect with no name or tooltip. SetLevel records the bonus from
 * skillLevel and has ArmorPot turn it into an armor multiplier, using the player's armor total
 * before this buff.
 */
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerBannerBearerBuff : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_BannerBearer_Buff";
        public static int Hash => EffectName.GetStableHashCode();

        public float ArmorBonus { get; private set; }

        public override void Setup(Character character)
        {
            m_name = "";
            m_tooltip = "";
            m_ttl = 2f;
            m_icon = Integration.IconRegistry.Get("warcaller.banner_bearer");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            ArmorBonus = skillLevel;
            // For non-players, 0 is passed as the prior armor total.
            float totalBefore = m_character is Player player ? ArmorPot.BeforeBannerBearer(player) : 0f;
            m_armorMultiplier = ArmorPot.Multiplier(skillLevel, totalBefore);
        }
    }
}
