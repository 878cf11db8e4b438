/*
 * A 2.5 second stat effect that ends itself on the first attack it modifies. It holds an attack
 * speed multiplier of 1 plus the player's riposte talent value, so 0.2 gives 1.2.
 */
using Core;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior.Effects {
    public class SE_WarriorRiposte : SE_Stats {
        public const string EffectName = "TT_Warrior_Riposte";
        public const float Duration = 2.5f;
        public static int Hash => EffectName.GetStableHashCode();

        public float AttackSpeedBonus { get; private set; }

        private bool _consumed;

        public override void Setup(Character character) {
            m_name = "$tt_warrior_riposte_name";
            m_tooltip = "$tt_warrior_riposte_desc";
            m_ttl = Duration;
            _consumed = false;
            if (character is Player player)
                AttackSpeedBonus = 1f
                    + TalentRuntimeService.GetValue(player, "warrior_riposte_speed_pct", 0f);
            base.Setup(character);
        }

        /// <summary>
        /// _consumed lets only the first attack count, and pushing m_time to m_ttl expires the
        /// effect; Setup resets the flag for each new application.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) {
            if (_consumed)
                return;

            _consumed = true;
            m_time = m_ttl;
        }
    }
}
