using Core;
using HarmonyLib;
using UnityEngine;

namespace Integration;

/// <summary>
/// Reapplies passive stat effects to the local player each time it spawns into the world.
/// </summary>
[HarmonyPatch(typeof(Player), "OnSpawned")]
public static class PlayerSpawnedPatch
{
    /// <summary>
    /// Only the local player's passives are applied here; remote players are skipped.
    /// </summary>
    private static void Postfix(Player __instance)
    {
        if (__instance != Player.m_localPlayer) return;
        TalentRuntime runtime = TalentRuntimeService.GetCached(__instance);
        // No cached runtime means nothing to sync yet.
        if (runtime == null) return;
        TalentPassivesService.SyncToPlayer(runtime);
    }
}

/// <summary>
/// Periodically resyncs passive talent effects on top of event-time application.
/// </summary>
public static class TalentPassivesHeartbeatPatch
{
    private static float _timer;
    private const float Interval = 2.0f;

    /// <summary>
    /// One shared timer drives this, which works because only the local player gets past the first
    /// check.
    /// </summary>
    public static void OnPlayerUpdatePostfix(Player instance)
    {
        if (instance != Player.m_localPlayer) return;
        _timer += Time.deltaTime;
        if (_timer < Interval) return;
        // The timer resets to zero and drops any overshoot, so ticks come at least 2 s apart and
        // drift later over time.
        _timer = 0f;

        // The timer is already reset, so a dead player just skips this 2 s tick.
        if (instance.IsDead()) return;

        // Republish the blocking skill on every tick, not only on shield switch,
        // so the snapshot doesn't go stale.
        Balance.Character_RPC_Damage_StaggerPatch.PublishBlockingSkill(instance);

        TalentRuntime runtime = TalentRuntimeService.GetCached(instance);
        if (runtime == null) return;
        TalentPassivesService.SyncToPlayer(runtime);
    }
}
