/*
 * Makes weapon-skill damage deterministic while the nerf setting is on. Both patches replace the
 * random factor with FactorAt applied to the skill's own factor. The postfix overwrites the result
 * of GetRandomSkillFactor. The prefix sets both min and max of GetRandomSkillRange to that same
 * value and skips the original. The tooltip patch reads the same factor through these helpers.
 */
using HarmonyLib;
using UnityEngine;
using Integration;

namespace Balance
{
    // Replaces the random skill damage factor of weapon skills with a constant one,
    // mapping the 0.0-1.0 skill factor to 0.4-0.7.
    public static class SkillDamageHelpers
    {
        /// <summary>
        /// Only the eleven skills listed here are affected; every other skill keeps its vanilla
        /// behaviour.
        /// </summary>
        public static bool IsWeaponDamageSkill(Skills.SkillType skillType)
        {
            switch (skillType)
            {
                case Skills.SkillType.Axes:
                case Skills.SkillType.Swords:
                case Skills.SkillType.Knives:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Spears:
                case Skills.SkillType.Bows:
                case Skills.SkillType.Unarmed:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.BloodMagic:
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.Crossbows:
                    return true;
                default:
                    return false;
            }
        }

        public static float GetNerfedConstantSkillDamageFactor(Skills skills, Skills.SkillType skillType) =>
            FactorAt(skills.GetSkillFactor(skillType));

        /// <summary>
        /// Worked values: 0 gives 0.4, 0.5 gives 0.55, and 1 gives 0.7. The clamp only matters for
        /// inputs outside 0..1, such as 2, which gives 1.
        /// </summary>
        public static float FactorAt(float skillFactor)
        {
            return Mathf.Clamp01(0.4f + 0.3f * skillFactor);
        }
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.GetRandomSkillFactor))]
    public static class Skills_GetRandomSkillFactor_Patch
    {
        private static void Postfix(Skills __instance, Skills.SkillType skillType, ref float __result)
        {
            if (!JotunnConfig.SkillDamageNerfEnabled) return;

            if (!SkillDamageHelpers.IsWeaponDamageSkill(skillType)) return;
            __result = SkillDamageHelpers.GetNerfedConstantSkillDamageFactor(__instance, skillType);
        }
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.GetRandomSkillRange))]
    public static class Skills_GetRandomSkillRange_Patch
    {
        private static bool Prefix(Skills __instance, Skills.SkillType skillType, ref float min, ref float max)
        {
            if (!JotunnConfig.SkillDamageNerfEnabled) return true;

            if (!SkillDamageHelpers.IsWeaponDamageSkill(skillType)) return true;

            float nerfed = SkillDamageHelpers.GetNerfedConstantSkillDamageFactor(__instance, skillType);
            min = nerfed;
            max = nerfed;
            // Setting min equal to max leaves no spread.
            return false;
        }
    }
}
