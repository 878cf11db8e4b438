/*
 * Peak Condition marker with start and end visuals. Its lifetime follows
 * ValkyriePeakConditionEffect.IsActive instead of a countdown, and it shows an icon with no text.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    public class SE_ValkyriePeakCondition : SE_Stats
    {
        public const string EffectName = "TT_Valkyrie_PeakCondition";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_peak_condition_name";
            m_tooltip = "$tt_valkyrie_peak_condition_desc";
            m_icon = IconRegistry.Get("valkyrie.peak_condition");
            // With a ttl of 0 the base sets no time limit, so the IsDone override below is what
            // ends the effect.
            m_ttl = 0f;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_valkyrie_peak_condition");
            m_stopEffects = Integration.StatusEffectVfx.OneShot("vfx_valkyrie_peak_condition_end");
            base.Setup(character);
        }

        /// <summary>
        /// Ends on the first check after the talent's condition stops holding for the owner. The
        /// base check is still kept.
        /// </summary>
        public override bool IsDone() => base.IsDone() || !ValkyriePeakConditionEffect.IsActive(m_character);

        /// <summary>
        /// Shows no icon text.
        /// </summary>
        public override string GetIconText() => "";
    }
}
