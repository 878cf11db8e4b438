using Core;
using HarmonyLib;

namespace Integration;

/// <summary>
/// Releases a player's talent runtime when the player leaves.
/// </summary>
[HarmonyPatch(typeof(Player), "OnDestroy")]
public static class PlayerCleanupPatch
{
    /// <summary>
    /// Runs for every destroyed player, not only the local one, so remote players' runtimes are
    /// freed too.
    /// </summary>
    private static void Postfix(Player __instance)
    {
        if (__instance == null) return;
        TalentRuntimeService.Remove(__instance);
    }
}
