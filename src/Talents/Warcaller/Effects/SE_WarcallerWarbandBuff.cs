using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerWarbandBuff : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_Warband";

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// Stamina-regen strength carried by this instance, and the time until which a weaker
        /// refresh is ignored, so a stale lower value cannot overwrite a fresh stronger one within
        /// one ttl. Once that time has passed, a weaker strength is accepted.
        /// </summary>
        private float _strength;
        private float _strongUntil;

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_warband_name";
            m_tooltip = "$tt_warcaller_warband_desc";
            m_ttl = 2.5f;
            m_icon = IconRegistry.Get("warcaller.warband");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Example: strength 0.3 is set at t=10 with a 2.5s ttl. A 0.2 refresh before t=12.5 is
            // ignored, and one after that time is taken.
            if (skillLevel < _strength && Time.time < _strongUntil)
                return;
            _strength = skillLevel;
            _strongUntil = Time.time + m_ttl;
            // Example: 0.3 gives 1.3× stamina regen.
            m_staminaRegenMultiplier = 1f + skillLevel;
        }

        public override string GetIconText() => "";
    }
}
