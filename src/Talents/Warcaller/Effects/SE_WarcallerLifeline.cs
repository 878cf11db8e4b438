/*
 * Heal over time given by the Lifeline pulse: 10s of healing in 0.5s steps, with the total HP
 * passed in as skillLevel. It also sets a custom attribute bit that LifelineEffect checks so heals
 * do not stack.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerLifeline : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_Lifeline";
        public const float Duration = 10f;

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_lifeline_buff_name";
            m_tooltip = "$tt_warcaller_lifeline_buff_desc";
            m_ttl = Duration;
            m_healthOverTimeDuration = Duration;
            m_healthOverTimeInterval = 0.5f;
            m_icon = IconRegistry.Get("warcaller.lifeline");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warcaller_lifeline", "sfx_dverger_heal_start");
            // Bit 28 is the flag LifelineEffect tests before it grants another heal. It is added
            // with OR, so other attributes stay.
            m_attributes |= (StatusEffect.StatusAttribute)(1 << 28);
            base.Setup(character);
        }

        /// <summary>
        /// skillLevel is the total heal in HP, spread evenly across the ticks.
        /// </summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            m_healthOverTime = skillLevel;
            // Example: a 10s duration at 0.5s intervals gives 20 ticks, so a 30 HP total heals 1.5
            // HP per tick.
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }

        /// <summary>
        /// Shows no icon text.
        /// </summary>
        public override string GetIconText() => "";
    }
}
