using System;
using System.Collections.Generic;
using HarmonyLib;

namespace Core;

/// <summary>
/// Registry for per-Player registrations. Every registered callback is
/// invoked once for each Player after its Awake has run.
/// </summary>
public static class PlayerRpcRegistry
{
    private static readonly List<Action<Player>> _registrations = [];

    public static void Register(Action<Player> registration)
    {
        // The same delegate registered twice is kept once, so it never runs twice per Player.
        if (!_registrations.Contains(registration))
            _registrations.Add(registration);
    }

    [HarmonyPatch(typeof(Player), "Awake")]
    private static class Patch
    {
        /// <summary>
        /// Runs callbacks in registration order. Players that ran Awake before a callback was
        /// registered never receive it.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            foreach (var registration in _registrations)
                registration(__instance);
        }
    }
}
