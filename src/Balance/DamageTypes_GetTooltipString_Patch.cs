/*
 * Replaces the weapon damage tooltip while the skill damage nerf setting is on. The prefix returns
 * true to let the original GetTooltipString run, or false to keep the string it built itself. For
 * weapon skills it prints each positive damage type twice: once at full skill, and in brackets at
 * the local player's current skill. Both values use the SkillDamageHelpers factors.
 */
using HarmonyLib;
using System.Text;
using UnityEngine;
using Integration;

namespace Balance
{
    // Weapons show damage as affected by skill level but the damage factor of skills is no longer linear.
    // This patch updates the damage tooltips to reflect the current damage factor, as well as the maximum.
    [HarmonyPatch(typeof(HitData.DamageTypes), nameof(HitData.DamageTypes.GetTooltipString), new[] { typeof(Skills.SkillType) })]
    public static class DamageTypes_GetTooltipString_Patch
    {
        private static bool Prefix(ref HitData.DamageTypes __instance, Skills.SkillType skillType, ref string __result)
        {
            if (!JotunnConfig.SkillDamageNerfEnabled) return true;

            if (Player.m_localPlayer == null)
            {
                // Without a local player there is no skill level to read, so the tooltip is left
                // empty and the original is skipped.
                __result = "";
                return false;
            }
            
            if (!SkillDamageHelpers.IsWeaponDamageSkill(skillType)) return true;

            float currentSkillFactor = SkillDamageHelpers.GetNerfedConstantSkillDamageFactor(Player.m_localPlayer.GetSkills(), skillType);
            // FactorAt(1) is the top of the nerfed range, 0.7.
            float maxSkillFactor = SkillDamageHelpers.FactorAt(1f);

            StringBuilder sb = new StringBuilder();
            AppendLine(sb, "$inventory_damage", __instance.m_damage, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_blunt", __instance.m_blunt, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_slash", __instance.m_slash, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_pierce", __instance.m_pierce, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_fire", __instance.m_fire, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_frost", __instance.m_frost, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_lightning", __instance.m_lightning, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_poison", __instance.m_poison, maxSkillFactor, currentSkillFactor);
            AppendLine(sb, "$inventory_spirit", __instance.m_spirit, maxSkillFactor, currentSkillFactor);

            __result = sb.ToString();
            return false;
        }

        // Damage types with no positive damage are skipped. Each line starts with a newline, so
        // the finished string opens with one. For example, 40 raw damage with a current factor of
        // 0.55 shows a max of 28 and a current value of 22.
        private static void AppendLine(StringBuilder sb, string label, float rawDamage, float maxFactor, float currentFactor)
        {
            if (rawDamage <= 0f) return;

            int max = Mathf.RoundToInt(rawDamage * maxFactor);
            int current = Mathf.RoundToInt(rawDamage * currentFactor);

            sb.AppendFormat("\n{0}: <color=orange>{1}</color> <color=yellow>({2})</color>",
                label, max, current);
        }
    }
}
