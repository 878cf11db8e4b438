using HarmonyLib;
using UnityEngine;

namespace Integration
{
    // Re-syncs the talent passives to the local player every 2 s, so changes between
    // spawns (equipment and the like) are picked up.
    public static class TalentPassivesHeartbeatPatch
    {
        /// <summary>
        /// A single static timer, because only the local player is processed.
        /// </summary>
        private static float _timer;
        private const float Interval = 2f;

        public static void OnPlayerUpdatePostfix(Player instance)
        {
            if (instance != Player.m_localPlayer) return;

            // Scaled time, so the heartbeat slows or stops along with game time.
            _timer += Time.deltaTime;
            if (_timer < Interval) return;
            _timer = 0f;

            // The timer is reset before this check, so a dead player is checked again 2 s later.
            if (instance.IsDead()) return;
            // Refresh the published blocking skill for combat hooks that have no
            // player at hand; it is at most 2 s stale.
            Balance.Character_RPC_Damage_StaggerPatch.PublishBlockingSkill(instance);

            Core.TalentRuntime cached = Core.TalentRuntimeService.GetCached(instance);
            if (cached == null) return;             // not loaded this session yet

            Core.TalentPassivesService.SyncToPlayer(cached);
        }
    }
}
