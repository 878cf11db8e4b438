/*
 * Demoralize: a 12s debuff with a visual that scales the target's attack damage by a multiplier
 * built from the fraction passed to SetLevel.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerDemoralize : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_Demoralize";
        public const float Duration = 12f;

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_demoralize_se_name";
            m_tooltip = "$tt_warcaller_demoralize_se_desc";
            m_ttl = Duration;
            m_icon = IconRegistry.Get("warcaller.demoralize");
            // With SkillType.All, the damage modifier applies to attacks of any skill.
            m_modifyAttackSkill = Skills.SkillType.All;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warcaller_demoralized");
            base.Setup(character);
        }

        /// <summary>
        /// skillLevel is the fraction of damage taken away; zero or less leaves damage unchanged.
        /// </summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Example: a skillLevel of 0.3 gives a damage multiplier of 0.7.
            m_damageModifier = skillLevel > 0f ? 1f - skillLevel : 1f;
        }
    }
}
