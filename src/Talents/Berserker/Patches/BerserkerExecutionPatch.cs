/*
 * Feeds a per-hit Execution bonus into the shared DamagePot when the local player hits a weakened
 * non-player target.
 */
using Core;
using Talents.Shared;

namespace Talents.Berserker.Patches;

// Execution: the local player's hits on non-player targets below the health threshold
// get a damage bonus.
public static class BerserkerExecutionPatch
{
    internal const float HpThreshold = 0.3f;

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (hit.GetAttacker() is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        if (instance.IsPlayer())
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_execution"))
            return;

        // The check is strictly below HpThreshold, so a target at exactly 30% health gets no
        // bonus.
        if (instance.GetHealthPercentage() >= HpThreshold)
            return;

        var dmgPct = talent.Cache.GetFloat("berserker_execution_dmg_pct", 0f);
        if (dmgPct <= 0f)
            return;

        // The bonus is added to DamagePot instead of being applied to the hit's damage here.
        DamagePot.AddHitBonus(dmgPct);
    }
}
