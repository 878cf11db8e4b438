using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Feint: a 2s window whose bonus damage is spent by the next sword, knife, club, polearm,
    /// spear or axe hit, which also ends the effect.
    /// </summary>
    public class SE_ValkyrieFeint : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_Feint";
        public const float Duration = 2f;

        public static int Hash => EffectName.GetStableHashCode();

        private bool _consumed;
        private float _bonus;

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_feint_name";
            m_tooltip = "$tt_valkyrie_feint_desc";
            m_ttl = Duration;
            m_icon = IconRegistry.Get("valkyrie.feint");
            _consumed = false;
            // The bonus is read once at Setup; a non-player gets 0.
            _bonus = character is Player player ? TalentRuntimeService.GetValue(player, "valkyrie_feint_damage_pct", 0f) : 0f;
            base.Setup(character);
            TalentHandVfx.SetActive(character, "valkyrie_feint_vfx_active", active: true);
        }

        public override void Stop()
        {
            TalentHandVfx.SetActive(m_character, "valkyrie_feint_vfx_active", active: false);
            base.Stop();
        }

        /// <summary>
        /// Spends the window on a melee weapon skill hit: returns the damage fraction and ends the
        /// effect, or 0 with no effect.
        /// </summary>
        public static float TryConsume(Player player, Skills.SkillType skill)
        {
            // _consumed stops a second hit from spending the window again before the expired
            // effect is removed.
            if (player.GetSEMan().GetStatusEffect(Hash) is not SE_ValkyrieFeint feint || feint._consumed)
                return 0f;
            // Any other skill leaves the window open and adds no bonus.
            if (skill is not (Skills.SkillType.Swords or Skills.SkillType.Knives or Skills.SkillType.Clubs
                    or Skills.SkillType.Polearms or Skills.SkillType.Spears or Skills.SkillType.Axes))
                return 0f;
            feint._consumed = true;
            // Setting m_time to the ttl makes the effect expire on its next update, and Stop then
            // clears the hand effect.
            feint.m_time = feint.m_ttl;
            return feint._bonus;
        }
    }
}
