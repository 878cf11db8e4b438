using Integration;
using Talents.Shared;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Seafarer's Currents speed buff. Re-applied every second by SeafarerWetSpeedEffect while the
    /// player is wet; the 1.5s ttl lets it lapse soon after.
    /// </summary>
    public class SE_WarcallerSeafarerCurrents : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_SeafarerCurrents";

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_seafarer_currents_se_name";
            m_tooltip = "$tt_warcaller_seafarer_currents_se_desc";
            // Half a second longer than the 1s re-apply interval, so the buff holds while the
            // player is wet.
            m_ttl = 1.5f;
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Example: 0.1 gives +10% movement speed.
            m_speedModifier = skillLevel;
        }
    }
}
