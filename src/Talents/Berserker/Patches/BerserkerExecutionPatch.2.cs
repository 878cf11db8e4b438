/*
 * Boosts the local player's hits on non-player targets whose health fraction is below 0.30 before
 * the hit lands. Damage is multiplied by 1 + dmgPct, so 0.25 turns 100 into 125.
 */
using Core;

namespace Talents.Berserker.Patches;

public static class BerserkerExecutionPatch {
    internal const float HpThreshold = 0.30f; // 30% of max HP.  target's HP before this hit.

    public static void OnCharacterDamagePrefix(Character instance, HitData hit) {
        if (hit.GetAttacker() is not Player player) return;
        if (player != Player.m_localPlayer) return;
        if (instance.IsPlayer()) return; // PvP untouched.

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_execution")) return;

        float hpPercent = instance.GetHealthPercentage();
        if (hpPercent >= HpThreshold) return;

        float dmgPct = runtime.Cache.GetFloat("berserker_execution_dmg_pct", 0f);
        if (dmgPct <= 0f) return;

        hit.ApplyModifier(1f + dmgPct);
    }
}
