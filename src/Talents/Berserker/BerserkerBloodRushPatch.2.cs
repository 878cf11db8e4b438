/*
 * Raises the local player's attack animation speed when they have the blood rush talent. The bonus
 * grows with missing health and depends on the weapon grip. Register adds a modifier to
 * AnimationSpeedManager at priority 400. The modifier gets a grip factor from GetWeaponMultiplier,
 * and it returns the incoming speed unchanged whenever any check fails or that factor is zero.
 */
using Core;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Berserker;

public static class BerserkerBloodRushPatch
{
    /// <summary>
    /// Health fraction at or below which the health factor reaches its full value of 1.
    /// </summary>
    internal const float MaxHpThreshold = 0.3f;
    private const float OneHandedMultiplier = 0.5f;

    public static void Register()
    {
        AnimationSpeedManager.Add((character, speed) =>
            {
                if (character != Player.m_localPlayer) return speed;

                var player = (Player)character;
                if (!player.InAttack()) return speed;
                if (!TalentRuntimeService.HasTalent(player, "berserker_blood_rush")) return speed;

                var multiplier = GetWeaponMultiplier(player);
                if (multiplier <= 0f) return speed;

                var hpPercent = player.GetHealthPercentage();
                // At full health the factor is 0. At 65% health it is (0.35 / 0.7) = 0.5. At 30%
                // or lower it clamps to 1.
                var healthFactor = Mathf.Clamp01((1f - hpPercent) / (1f - MaxHpThreshold));
                var baseSpeed = TalentRuntimeService.GetValue(player, "berserker_blood_rush_speed_pct");
                var bonusSpeed = healthFactor * baseSpeed * multiplier;

                // Example: a factor of 0.5, a speed stat of 0.15 and a one-handed multiplier of
                // 0.5 give a bonus of 0.0375, so speed becomes speed × 1.0375.
                return speed * (1.0 + bonusSpeed);
            }, priority: 400);
    }

    private static float GetWeaponMultiplier(Player player)
    {
        var weapon = player.GetCurrentWeapon();
        if (weapon == null) return 0f;
        if (weapon.m_shared.m_itemType is ItemDrop.ItemData.ItemType.TwoHandedWeapon
            or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft) return 1f;
        // A one-handed weapon counts only while the left hand holds an item, at half strength.
        // With an empty left hand the result is 0, which turns the bonus off.
        return player.GetLeftItem() != null ? OneHandedMultiplier : 0f;
    }
}
