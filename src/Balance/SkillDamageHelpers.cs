using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Weapon damage is set by skill rather than rolled: the factor runs from
    /// 0.4 at skill 0 to 1.0 at full skill.
    /// </summary>
    public static class SkillDamageHelpers
    {
        /// <summary>
        /// Skills not listed here keep the stock random roll.
        /// </summary>
        public static bool IsWeaponDamageSkill(Skills.SkillType skillType)
        {
            switch (skillType)
            {
                case Skills.SkillType.Swords:
                case Skills.SkillType.Knives:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.Spears:
                case Skills.SkillType.Axes:
                case Skills.SkillType.Bows:
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:
                case Skills.SkillType.Unarmed:
                case Skills.SkillType.Crossbows:
                    return true;
                default:
                    return false;
            }
        }

        public static float GetSkillDamageFactor(Skills skills, Skills.SkillType skillType) =>
            FactorAt(skills.GetSkillFactor(skillType));

        public static float FactorAt(float skillFactor)
        {
            // For example, a skill factor of 0.5 gives 0.4 + 0.3 = 0.7. Clamp01 caps any factor
            // above 1 at 1.0.
            return Mathf.Clamp01(0.4f + 0.6f * skillFactor);
        }
    }

    // The random skill factor for a weapon skill is replaced by the fixed
    // skill-based factor.
    [HarmonyPatch(typeof(Skills), nameof(Skills.GetRandomSkillFactor))]
    public static class Skills_GetRandomSkillFactor_Patch
    {
        static void Postfix(Skills __instance, Skills.SkillType skillType,
            ref float __result)
        {
            if (!SkillDamageHelpers.IsWeaponDamageSkill(skillType))
                return;

            // The stock roll is discarded, so a weapon skill's factor no longer varies from hit to
            // hit.
            __result = SkillDamageHelpers.GetSkillDamageFactor(__instance, skillType);
        }
    }

    // The range a weapon skill's factor is drawn from collapses to the fixed
    // skill-based factor: min = max. The stock method is skipped.
    [HarmonyPatch(typeof(Skills), nameof(Skills.GetRandomSkillRange))]
    public static class Skills_GetRandomSkillRange_Patch
    {
        static bool Prefix(Skills __instance, Skills.SkillType skillType, ref float min, ref float max)
        {
            if (!SkillDamageHelpers.IsWeaponDamageSkill(skillType)) return true;
            float factor = SkillDamageHelpers.GetSkillDamageFactor(__instance, skillType);
            min = factor;
            max = factor;
            // Returning false skips the stock method. Non-weapon skills return true above and run
            // it.
            return false;
        }
    }

    // With min = max, weapon damage tooltips show ranges like "(40-40)"; those
    // are collapsed to "(40)". Only the exact "(N-N)" shape is touched, and only
    // for weapon damage skills.
    [HarmonyPatch(typeof(HitData.DamageTypes), nameof(HitData.DamageTypes.GetTooltipString),
        new System.Type[] { typeof(Skills.SkillType) })]
    public static class DamageTypes_GetTooltipString_Patch
    {
        // The \1 backreference needs both numbers to be equal, so "(30-40)" is left alone. Only
        // whole-digit numbers match.
        static readonly Regex SameRange = new Regex(@"\((\d+)-\1\)", RegexOptions.Compiled);
        static void Postfix(Skills.SkillType skillType, ref string __result)
        {
            // Null or empty text, and skills outside the weapon list, keep their tooltip
            // unchanged.
            if (string.IsNullOrEmpty(__result) || !SkillDamageHelpers.IsWeaponDamageSkill(skillType))
                return;
            __result = SameRange.Replace(__result, "($1)");
        }
    }
}
