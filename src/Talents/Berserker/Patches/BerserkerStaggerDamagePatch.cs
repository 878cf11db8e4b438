/*
 * A damage-prefix hook that scales the hit's stagger multiplier for attacks by the local player.
 */
using Core;

namespace Talents.Berserker.Patches;

// stagger_damage_pct: the local player's hits build that fraction more stagger.
public static class BerserkerStaggerDamagePatch
{
    public static void OnCharacterDamagePrefix(Character target, HitData hit)
    {
        if (target == null)
            return;

        if (hit.GetAttacker() is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var pct = TalentRuntimeService.GetCached(player)?
            .Cache.GetFloat("stagger_damage_pct", 0f) ?? 0f;
        if (pct <= 0f)
            return;

        // The increase is multiplicative: 0.25 turns a 1.0 multiplier into 1.25, and a 2.0
        // multiplier into 2.5.
        hit.m_staggerMultiplier *= 1f + pct;
    }
}
