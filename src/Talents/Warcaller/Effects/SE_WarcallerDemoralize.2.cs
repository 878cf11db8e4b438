/*
 * Debuff that WarcallerDemoralizePatch puts on a creature hit by the local player, with the
 * talent's damage percentage as its level. SetLevel turns that level into the damage modifier, and
 * Setup applies the modifier to every attack skill. Setup and Stop toggle the creature's health
 * bar marker.
 */
using Core;
using Integration;
using Jotunn.Managers;

namespace Talents.Warcaller.Effects
{
    // -----------------------------------------------------------------------
    // Demoralize SE — reduces the affected creature's outgoing damage.
    // -----------------------------------------------------------------------
    public class SE_WarcallerDemoralize : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_Demoralize";
        public static int Hash => EffectName.GetStableHashCode();

        public const float Duration = 12f;

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_demoralize_se_name";
            m_tooltip = "$tt_warcaller_demoralize_se_desc";
            // The patch adds this effect with resetTime false, so the 12s duration is not reset by
            // that call.
            m_ttl = Duration;
            m_icon = IconRegistry.Get("warcaller.demoralize");
            // Setting the skill type to All lets the damage modifier from SetLevel apply to every
            // attack skill, not one weapon type.
            m_modifyAttackSkill = Skills.SkillType.All;
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warcaller_demoralized");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop()
        {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        // The level is the damage reduction: outgoing damage is scaled by
        // 1 - level; a zero level leaves damage unchanged.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // For example, a level of 0.3 gives a modifier of 0.7. A zero or negative level gives
            // 1.
            m_damageModifier = skillLevel > 0f ? 1f - skillLevel : 1f;
        }
    }
}
