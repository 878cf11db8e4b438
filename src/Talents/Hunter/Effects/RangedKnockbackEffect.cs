/*
 * Adds the talent's flat push force to hits by players with bows, crossbows or elemental magic.
 */
using Core;

namespace Talents.Hunter.Effects
{
    // Adds a flat push force to bow, crossbow and elemental magic hits.
    internal static class RangedKnockbackEffect
    {
        public static void Register()
        {
            SE_TalentPassives.RegisterAttack(OnAttack);
        }

        private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData)
        {
            if (character is not Player player)
                return;
            if (skill is not (Skills.SkillType.Bows or Skills.SkillType.Crossbows or Skills.SkillType.ElementalMagic))
                return;
            // The value is read per player on each hit; with a default of 0, a missing talent
            // leaves the hit unchanged.
            var flat = TalentRuntimeService.GetValue(player, "ranged_knockback_flat", 0f);
            if (flat <= 0f)
                return;
            hitData.m_pushForce += flat;
        }
    }
}
