using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Berserker.Patches;

// Tenet (N3, glass_cannon): heal no longer affects your HP above a configured
// percentage of max — incoming healing over the cap is discarded, and heals that
// would overflow are clipped to land exactly on it. Outgoing damage is multiplied
// by (1 + DmgPct).
public static class BerserkerGlassCannonPatch
{
    public static void OnCharacterHealPrefix(Character instance, ref float hp)
    {
        if (instance is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_glass_cannon"))
            return;

        var hpCapPct = talent.Cache.GetFloat("berserker_glass_cannon_hp_cap_pct", 0f);
        // A cap of 0, or of 1 and above, turns off the heal cap. The damage bonus below does not
        // depend on it.
        if (hpCapPct <= 0f || hpCapPct >= 1f)
            return;

        var cap = player.GetMaxHealth() * hpCapPct;
        var health = player.GetHealth();

        // Example: max health 200 at pct 0.6 gives a cap of 120. At 100 health, a 50 heal is cut
        // to 20.
        if (health >= cap)
        {
            // Already at/over the cap: discard the incoming heal.
            hp = 0f;
        }
        else
        {
            // Clip hp so the final health lands exactly on the cap.
            hp = Mathf.Min(hp, cap - health);
        }
    }

    public static void OnCharacterDamagePrefix(HitData hit)
    {
        if (hit.GetAttacker() is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_glass_cannon"))
            return;

        var dmgPct = talent.Cache.GetFloat("berserker_glass_cannon_dmg_pct", 0f);
        if (dmgPct <= 0f)
            return;

        // A dmgPct of 0.2 adds 0.2 to this hit's DamagePot bonus.
        Talents.Shared.DamagePot.AddHitBonus(dmgPct);
    }
}
