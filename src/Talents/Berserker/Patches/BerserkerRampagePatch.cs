/*
 * Adds one Rampage stack on each registered kill and turns the stacks into a scaled attack bonus.
 */
using Core;
using HarmonyLib;
using System;
using Talents.Berserker.Effects;
using UnityEngine;

namespace Talents.Berserker.Patches;

[HarmonyPatch(typeof(Game), "RPC_RegisterKill")]
public static class BerserkerRampagePatch
{
    public const int MaxStacks = 5;
    public const float WindowDuration = 25f;

    private static void Postfix()
    {
        var player = Player.m_localPlayer;
        if (player == null || player.IsDead()) return;

        var talent = TalentRuntimeService.GetCached(player);
        var pct = talent?.Cache.GetFloat("berserker_rampage_damage_pct", 0f) ?? 0f;
        if (pct <= 0f) return;

        var seman = player.GetSEMan();
        var effect = seman.GetStatusEffect(SE_BerserkerRampage.Hash) as SE_BerserkerRampage;
        // The stack count is capped at MaxStacks. Re-adding with resetTime true restarts the
        // WindowDuration timer, so stacks persist while kills keep arriving.
        var stacks = Math.Min((effect != null ? effect.Stacks : 0) + 1, MaxStacks);

        seman.AddStatusEffect(SE_BerserkerRampage.Hash, true, stacks);
    }

    public static float AttackBonus(Player player)
    {
        var se = player.GetSEMan().GetStatusEffect(SE_BerserkerRampage.Hash) as SE_BerserkerRampage;
        if (se == null) return 0f;

        var pct = TalentRuntimeService.GetValue(player, "berserker_rampage_damage_pct", 0f);
        // For example, 3 stacks with a talent value of 0.2 give 0.2 * 3 / 5 = 0.12.
        return pct * se.Stacks / MaxStacks;
    }
}
