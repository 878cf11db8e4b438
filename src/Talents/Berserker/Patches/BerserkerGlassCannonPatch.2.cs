/*
 * Glass Cannon caps the local player's healing below max health and boosts the local player's
 * outgoing hit damage by a flat percentage.
 */
using Core;
using UnityEngine;

namespace Talents.Berserker.Patches;

public static class BerserkerGlassCannonPatch {
    public static void OnCharacterHealPrefix(Character instance, ref float hp) {
        if (instance is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_glass_cannon")) return;

        float capPct = runtime.Cache.GetFloat("berserker_glass_cannon_hp_cap_pct", 0f);
        if (capPct <= 0f) return;

        // Example: max 200 and capPct 0.3 give a cap of 140. At 130 HP a 25 HP heal becomes 10; at
        // 140 or above it becomes 0.
        float capHp = ((Character)player).GetMaxHealth() * (1f - capPct);
        float currentHp = ((Character)player).GetHealth();
        if (currentHp >= capHp) {
            hp = 0f; // already at/above the cap — never regen above it.
            return;
        }

        hp = Mathf.Min(hp, capHp - currentHp);
    }

    public static void OnCharacterDamagePrefix(HitData hit) {
        if (hit.GetAttacker() is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_glass_cannon")) return;

        float dmgPct = runtime.Cache.GetFloat("berserker_glass_cannon_dmg_pct", 0f);
        if (dmgPct <= 0f) return;

        // Example: dmgPct 0.5 scales a 40 damage hit to 60.
        hit.ApplyModifier(1f + dmgPct);
    }
}
