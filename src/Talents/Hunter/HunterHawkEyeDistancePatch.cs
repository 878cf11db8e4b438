using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using Talents.Shared;
using Core;

namespace Talents.Hunter;

// Hawk Eye: ranged distance-scaled damage payoff via a
// ConditionalWeakTable of projectiles fired with the shooter's
// ranged-distance bonus. When the projectile hits, the matching marker is
// consumed and the travel distance from Projectile.m_startPoint to the hit
// point scales the bonus by a linear 0..1 factor across the 20..80 m band.
[HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
public static class HunterHawkEyeDistancePatch
{
    // Per-projectile marker: stores the shooter's max bonus percentage
    // (as a fraction, e.g. 0.3 for +30%). Weak keys mean entries clean up
    // for free when the Projectile is destroyed.
    internal class MarkedShot
    {
        public float MaxBonus;
    }

    // Marker map: Projectile instance -> marker. Consume removes entries
    // when the payoff fires.
    internal static readonly ConditionalWeakTable<Projectile, HunterHawkEyeDistancePatch.MarkedShot> MarkedForDistanceBonus = new();

    // Setup fires for every ranged projectile: regular bows and crossbows.
    // We read the local player's ranged-distance value and mark the
    // projectile only when positive, keeping non-talent archers at zero
    // overhead.
    private static void Postfix(Projectile __instance, Character owner, ItemDrop.ItemData item)
    {
        if (__instance == null) return;
        if (owner is not Player player || player != Player.m_localPlayer) return;
        if (item?.m_shared?.m_skillType != Skills.SkillType.Bows
         && item?.m_shared?.m_skillType != Skills.SkillType.Crossbows) return;

        float value = TalentRuntimeService.GetValue(player, "hunter_hawk_eye_distance_damage_pct", 0f);
        if (value <= 0f) return;

        // The projectile itself is the weak key, so destroyed projectiles
        // drop off the table automatically. Remove first so a repeated
        // Setup on the same projectile replaces its marker.
        HunterHawkEyeDistancePatch.MarkedForDistanceBonus.Remove(__instance);
        HunterHawkEyeDistancePatch.MarkedForDistanceBonus.Add(__instance, new HunterHawkEyeDistancePatch.MarkedShot { MaxBonus = value });
    }
}

/// <summary>
/// Turns a marked projectile's hit into a bonus fraction based on how far it travelled.
/// </summary>
internal static class HunterHawkEyeDistanceBonus
{
    // Distance band over which the damage ramps 0-1. Below MinDistance the
    // projectile deals base damage; above MaxDistance the max bonus applies.
    internal const float MinDistance = 20f;
    /// <summary>
    /// With these values the 60 m band maps linearly onto 0..1.
    /// </summary>
    internal const float MaxDistance = 80f;

    // Consumes a marker on hit, returning the bonus fraction (0..MaxBonus)
    // applied for this projectile. Safe to call for non-marked projectiles
    // (returns 0). Hits on objects without IDestructible return 0 and keep
    // the marker, so grazing such an object does not waste the shot.
    internal static float Consume(Projectile projectile, Collider collider, Vector3 hitPoint,
        out bool onCharacter)
    {
        onCharacter = false;
        if (projectile == null || collider == null) return 0f;
        if (!HunterHawkEyeDistancePatch.MarkedForDistanceBonus.TryGetValue(projectile, out var marker)) return 0f;

        var hitObj = Projectile.FindHitObject(collider);
        // A hit object without IDestructible returns before the marker is removed, so that
        // projectile stays marked.
        if (hitObj == null || hitObj.GetComponent<IDestructible>() == null) return 0f;

        // Removed before the distance check, so a hit under 20 m still uses up the marker and pays
        // nothing.
        HunterHawkEyeDistancePatch.MarkedForDistanceBonus.Remove(projectile);
        // Stays false on every early return, including the unmarked case.
        onCharacter = hitObj.GetComponent<Character>() != null;

        // Measures straight-line distance from the start point, not the flight path. With MaxBonus
        // 0.3 at 50 m, t = 0.5 and the fraction is 0.15. At 100 m, t clamps to 1 and the fraction
        // is 0.3.
        float distance = Vector3.Distance(projectile.m_startPoint, hitPoint);
        float t = Mathf.InverseLerp(MinDistance, MaxDistance, distance);
        // No floating text is shown at or below MinDistance.
        if (t <= 0f) return 0f;

        float fraction = marker.MaxBonus * t;
        // Shows the multiplier, so a fraction of 0.15 displays as 115%.
        DamageTextHelper.ShowBonusPercent(hitPoint, 1f + fraction);
        return fraction;
    }
}
