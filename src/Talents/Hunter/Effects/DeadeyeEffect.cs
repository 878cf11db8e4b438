/*
 * Returns the power-draw damage talent value as an attack bonus for bows and crossbows, and zero
 * for every other skill.
 */
using Core;

namespace Talents.Hunter.Effects;

internal static class DeadeyeEffect
{
    internal static float AttackBonus(Player player, Skills.SkillType skill)
    {
        if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows) return 0f;

        float value = TalentRuntimeService.GetValue(player, "hunter_power_draw_damage_pct", 0f);
        return value;
    }
}
