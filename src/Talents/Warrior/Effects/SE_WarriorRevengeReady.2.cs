/*
 * A 2.5 second marker effect with no stats of its own. While it is active, the revenge hand VFX
 * flag is on; Setup switches it on and Stop switches it off.
 */
using Talents.Shared;

namespace Talents.Warrior.Effects {
    public class SE_WarriorRevengeReady : StatusEffect {
        public const string EffectName = "TT_Warrior_RevengeReady";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character) {
            m_ttl = 2.5f;
            base.Setup(character);
            SetVfx(character, true);
        }

        public override void Stop() {
            SetVfx(m_character, false);
            base.Stop();
        }

        private static void SetVfx(Character character, bool active) {
            TalentHandVfx.SetActive(character, "warrior_revenge_vfx_active", active);
        }
    }
}
