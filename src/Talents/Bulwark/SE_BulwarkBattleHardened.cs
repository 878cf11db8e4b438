/*
 * A stats status effect lasting 1.5 seconds, whose stagger modifier is taken from the level it is
 * given. Setup reports it active to the health bar's effect list, and Stop reports it inactive
 * under the same hash.
 */
using Integration;
using UnityEngine;

namespace Talents.Bulwark {
    public class SE_BulwarkBattleHardened : SE_Stats {
        public const string EffectName = "TT_Bulwark_BattleHardened";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_battle_hardened_se_name";
            m_tooltip = "$tt_bulwark_battle_hardened_se_desc";
            m_ttl = 1.5f;
            m_icon = IconRegistry.Get("bulwark.battle_hardened");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop() {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel) {
            base.SetLevel(itemLevel, skillLevel);
            // The skill level passed in is used directly as the stagger modifier.
            m_staggerModifier = skillLevel;
        }

        /// <summary>
        /// Empty, so the icon carries no text.
        /// </summary>
        public override string GetIconText() => "";
    }
}
