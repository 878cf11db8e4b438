using HarmonyLib;
using UnityEngine;
using Core;
using Integration;
using Talents.Shared;

namespace Talents.Hunter;

/// <summary>
/// Quiver Economy helper: rolls the chance to save ammunition on a ranged shot.
/// </summary>
internal static class HunterQuiverEconomy
{
    /// <summary>
    /// Valheim consumes 1 ammo per projectile by default. Quiver Economy reduces that by chance.
    /// </summary>
    public static bool TryRollSave(Player player)
    {
        var runtime = TalentRuntimeService.Get(player);
        if (runtime == null)
            return false;

        // Clamped, so values above 1 save every shot and negative values never do.
        float chance = Mathf.Clamp01(runtime.Cache.GetFloat("quiver_economy_chance", 0f));
        if (chance <= 0f)
            return false;

        // A chance of 0.25 saves about one shot in four.
        return UnityEngine.Random.value < chance;
    }
}
