using Core;
using UnityEngine;

namespace Talents.Bulwark.Effects;

// Melee damage bonus that scales with current health.
internal static class BulwarksEdgeEffect
{
    internal const float HpPerStep = 25f;

    private static float _factor;

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache =>
            _factor = cache.HasFlag("bulwarks_edge") ? cache.GetFloat("bulwarks_edge_bonus") : 0f);
        SE_TalentPassives.RegisterAttack(OnAttack);
    }

    private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData)
    {
        // The factor is refreshed from the synced talent cache. A zero factor means the talent is
        // absent.
        if (_factor <= 0f) return;

        // Each 25 HP of current health adds `_factor` to the damage multiplier.
        var guards = (character.GetHealth() / HpPerStep) * _factor;
        hitData.m_damage.Modify(1f + guards);
    }
}
