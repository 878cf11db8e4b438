using Integration;
using System;

namespace Talents.Warcaller.Effects
{
    // -----------------------------------------------------------------------
    // Lifeline heal over time. The level is the total health restored over
    // the duration, in ticks every 0.5s. HealingAttribute marks a running
    // Lifeline heal so LifelineEffect doesn't stack another one.
    // -----------------------------------------------------------------------
    public class SE_WarcallerLifeline : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_Lifeline";
        public static int Hash => EffectName.GetStableHashCode();

        public const float Duration = 10f;

        // Attribute flag marking a player with a running Lifeline heal.
        public const StatusEffect.StatusAttribute HealingAttribute = (StatusEffect.StatusAttribute)(1 << 28);

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_lifeline_buff_name";
            m_tooltip = "$tt_warcaller_lifeline_buff_desc";
            m_ttl = Duration;
            m_healthOverTimeDuration = Duration;
            m_healthOverTimeInterval = 0.5f;
            m_icon = IconRegistry.Get("warcaller.lifeline");
            m_startEffects = StatusEffectVfx.StartEffects(
                "vfx_warcaller_lifeline",
                "sfx_dverger_heal_start");
            m_attributes |= HealingAttribute;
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
            m_healthOverTime = skillLevel;
            // 10s at 0.5s intervals gives 20 ticks.
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            // Example: 100 health over 20 ticks heals 5 per tick.
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }

        public override string GetIconText() => "";
    }
}
