/*
 * Speed buff for Seafarer's Currents. SeafarerWetSpeedEffect re-adds it with resetTime true once a
 * second while the caster is wet, using the talent percentage as the level. Setup and Stop toggle
 * its health bar marker.
 */
using Integration;

namespace Talents.Warcaller.Effects
{
    // -----------------------------------------------------------------------
    // Seafarer's Currents speed buff — 1.5s, refreshed by
    // SeafarerWetSpeedEffect while the caster is wet. The level is the
    // speed modifier.
    // -----------------------------------------------------------------------
    public class SE_WarcallerSeafarerCurrents : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_SeafarerCurrents";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_seafarer_currents_se_name";
            m_tooltip = "$tt_warcaller_seafarer_currents_se_desc";
            // The ttl is longer than the 1s refresh, so the buff does not flicker while the caster
            // stays wet. It lapses within 1.5s after refreshes stop.
            m_ttl = 1.5f;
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
            // For example, a talent value of 0.1 sets the speed modifier to 0.1.
            m_speedModifier = skillLevel;
        }
    }
}
