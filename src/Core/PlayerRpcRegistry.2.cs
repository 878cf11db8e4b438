/*
 * Collects per-player setup callbacks in a static list, and a Harmony postfix on Player.Awake runs
 * each one, in registration order, on every player as it wakes.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace Core;

/// <summary>Runs registered player setup callbacks (such as RPC registrations) in Player.Awake.</summary>
public static class PlayerRpcRegistry
{
    private static readonly List<Action<Player>> _registrations = new List<Action<Player>>();

    public static void Register(Action<Player> registration)
    {
        // Equal delegates are stored once, and a callback added after a player has woken never
        // runs for that player.
        if (!_registrations.Contains(registration)) _registrations.Add(registration);
    }

    [HarmonyPatch(typeof(Player), "Awake")]
    private static class Patch
    {
        private static void Postfix(Player __instance)
        {
            foreach (Action<Player> registration in _registrations) registration(__instance);
        }
    }
}
