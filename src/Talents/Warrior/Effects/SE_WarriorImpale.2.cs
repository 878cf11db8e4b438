/*
 * A 4 second bleed that ticks health once per second with a blood-hit effect at random rotation
 * and takes its damage per tick from the item level. It keeps the health bar's marker for this
 * hash in step by switching it on in Setup and off in Stop.
 */
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior.Effects {
    public class SE_WarriorImpale : SE_Stats {
        public const string EffectName = "TT_Warrior_Impale";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character) {
            m_name = "$tt_warrior_impale_name";
            m_tooltip = "$tt_warrior_impale_desc";
            m_ttl = 4f;
            m_icon = Integration.IconRegistry.Get("warrior.master_at_arms");
            m_healthPerTick = 0f;
            m_tickInterval = 1f;
            m_healthPerTickMinHealthPercentage = 0f;
            m_tickEffect = Integration.StatusEffectVfx.Valheim("vfx_BloodHit");
            foreach (var ed in m_tickEffect.m_effectPrefabs)
                ed.m_randomRotation = true;

            base.Setup(character);
            Integration.HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop() {
            Integration.HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel) {
            base.SetLevel(itemLevel, skillLevel);
            // Damage scales with item level: level 3 gives -3 health per tick. The zero set in
            // Setup remains if SetLevel is never called.
            m_healthPerTick = -itemLevel;
        }
    }
}
