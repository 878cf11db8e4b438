using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerMarchBuff : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_MarchBuff";

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_battle_march_buff_name";
            m_tooltip = "$tt_warcaller_battle_march_buff_desc";
            // 2.5s ttl, so the buff lapses unless it is refreshed.
            m_ttl = 2.5f;
            m_icon = IconRegistry.Get("warcaller.battle_march");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warcaller_battle_march");
            base.Setup(character);
        }

        /// <summary>
        /// Shows no icon text.
        /// </summary>
        public override string GetIconText() => "";

        /// <summary>
        /// skillLevel raises movement speed and lowers run stamina drain by the same fraction;
        /// zero or less leaves both untouched.
        /// </summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // With zero or a negative level, the speed and drain modifiers keep whatever values
            // they already hold.
            if (skillLevel <= 0f)
                return;
            m_speedModifier = skillLevel;
            // Example: 0.15 gives +15% speed and a −15% run stamina drain.
            m_runStaminaDrainModifier = -skillLevel;
        }
    }
}
