using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie.Patches;

// Starting a dodge drops a carried bomb at the spot the dodge began. It goes off after
// Delay seconds, once the roll has carried the player away from it.

[HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
public static class ValkyrieEvasionBombPatch
{
    /// <summary>
    /// Seconds between the dodge starting and the blast.
    /// </summary>
    internal const float Delay = 0.6f;

    /// <summary>
    /// Runs before UpdateDodge, so it captures the queued timer before this frame ticks it and the
    /// position the dodge starts from.
    /// </summary>
    static void Prefix(Player __instance, out (float queued, Vector3 position) __state) =>
        __state = (__instance.m_queuedDodgeTimer, __instance.transform.position);

    static void Postfix(Player __instance, (float queued, Vector3 position) __state)
    {
        // Only the local player's own client consumes a bomb and detonates it.
        if (__instance != Player.m_localPlayer) return;
        // Only when the sidestep actually got started: the queued timer has to have been
        // burning and have expired this frame — not a dodge that didn't happen.
        if (__state.queued <= 0f || __instance.m_queuedDodgeTimer != 0f) return;
        if (!EvasionToggleEffect.Enabled) return;

        var bomb = BombHelper.TryConsumeBomb(__instance);
        if (bomb == null || !BombHelper.TryGetExplosionPrefab(bomb, out var explosion)) return;

        // Copied to a local so the delayed blast uses the starting point, not where the roll ends.
        var at = __state.position;
        LocalDelay.Run(__instance, Delay, () => BombHelper.Explode(explosion, bomb, at));
    }
}
