/*
 * Computes the Blood Rush speed bonus for a player. It grows linearly as health falls, reaches its
 * full value at 30% health, and is scaled by what the player wields.
 */
using BepInEx.Configuration;
using Core;
using M2Core.Config;
using UnityEngine;

namespace Talents.Berserker;

public static class BerserkerBloodRushPatch
{
    internal const float MaxHpThreshold = 0.3f;
    private const float OneHandedMultiplier = 0.5f;

    public static float Bonus(Player player)
    {
        if (!TalentRuntimeService.HasTalent(player, "berserker_blood_rush"))
            return 0f;

        var weaponMultiplier = GetWeaponMultiplier(player);
        if (weaponMultiplier <= 0f)
            return 0f;

        var hp = player.GetHealthPercentage();
        // progress is 0 at full health and 1 at MaxHpThreshold or below. For example, 65% health
        // gives (1-0.65)/(1-0.3) = 0.5, which is half the talent value.
        var progress = Mathf.Clamp01((1f - hp) / (1f - MaxHpThreshold));
        return progress
               * TalentRuntimeService.GetValue(player, "berserker_blood_rush_speed_pct", 0f)
               * weaponMultiplier;
    }

    private static float GetWeaponMultiplier(Player player)
    {
        var weapon = player.GetCurrentWeapon();
        if (weapon == null)
            return 0f;

        // Two-handed weapons get the full bonus; otherwise only an occupied off-hand
        // gets a reduced share.
        if (weapon.m_shared.m_itemType is ItemDrop.ItemData.ItemType.TwoHandedWeapon
            or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
            return 1f;

        // A one-handed weapon with something in the left hand gets half the bonus; with an empty
        // off-hand it gets nothing.
        return player.GetLeftItem() != null ? OneHandedMultiplier : 0f;
    }
}
