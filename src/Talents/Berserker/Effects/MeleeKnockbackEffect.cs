/*
 * Registers an attack callback with SE_TalentPassives that scales down a player's push force on
 * each hit before the hit goes out.
 */
using Core;
using Talents.Shared;

namespace Talents.Berserker.Effects;

// A negative attack_knockback_pct reduces the push force of the player's hits;
// projectile attacks are exempt.
internal static class MeleeKnockbackEffect
{
    public static void Register()
    {
        Core.SE_TalentPassives.RegisterAttack(OnAttack);
    }

    private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData)
    {
        if (character is not Player player)
            return;

        if (player.m_currentAttack?.m_attackType is Attack.AttackType.Projectile or Attack.AttackType.TriggerProjectile)
            return;

        var pct = TalentRuntimeService.GetValue(player, "attack_knockback_pct", 0f);
        if (pct >= 0f)
            return;

        // The factor is floored at 0. A value of -0.4 leaves 60% of the push, while -1.5 removes
        // all push instead of reversing it.
        hitData.m_pushForce *= UnityEngine.Mathf.Max(0f, 1f + pct);
    }
}
