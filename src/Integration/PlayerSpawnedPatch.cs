using HarmonyLib;
using UnityEngine;

namespace Integration
{
    // Re-applies the cached talent passives to the local player when it spawns.
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    public static class PlayerSpawnedPatch
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player gets passives applied here.
            if (__instance != Player.m_localPlayer) return;
            Core.TalentRuntime cached = Core.TalentRuntimeService.GetCached(__instance);
            // Nothing is cached before the talents are loaded. The heartbeat applies them once
            // they are.
            if (cached == null) return;
            Core.TalentPassivesService.SyncToPlayer(cached);
        }
    }
}
