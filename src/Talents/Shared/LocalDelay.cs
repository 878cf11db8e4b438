using System;
using System.Collections;
using UnityEngine;

namespace Talents.Shared;

// Runs an action after a delay, on the player's own coroutine, and only if he is still the
// living local player by then.
internal static class LocalDelay
{
    public static void Run(Player player, float seconds, Action action)
    {
        if (player == null || action == null) return;

        // Runs on the player's coroutine, so it stops if the player object is destroyed.
        player.StartCoroutine(After(player, seconds, action));
    }

    private static IEnumerator After(Player player, float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);

        // Checked again after the wait: the player may have died or stopped being the local player
        // by then.
        if (player == null || player.IsDead() || player != Player.m_localPlayer) yield break;

        action();
    }
}
