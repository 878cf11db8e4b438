/*
 * Registers an attack hook that scales the push force of each hit made by a Player by 1 - pct,
 * clamped so it never goes negative.
 */
using Core;
using UnityEngine;

namespace Talents.Berserker.Effects;

/*
 * Tether: reduces the knockback of the player's outgoing hits (berserker_tether_knockback_pct).
 */
internal static class TetherEffect {
    public static void Register() {
        SE_TalentPassives.RegisterAttack(OnAttack);
    }

    private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData) {
        if (character is not Player player) return;

        float pct = TalentRuntimeService.GetValue(player, "berserker_tether_knockback_pct", 0f);

        if (pct <= 0f) return;
        // Example: pct 0.4 leaves 60% of the push; pct 1.5 clamps to zero.
        hitData.m_pushForce *= Mathf.Max(0f, 1f - pct);
    }
}
