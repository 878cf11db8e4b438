/*
 * Taunts nearby enemies toward the local player when they press the warden key.
 * OnPlayerUpdatePostfix checks the talent, the key, the weapon and the status effects.
 * ExecuteWarden then applies aggro directly to enemies this client owns and sends the TT_Warden
 * RPC for the rest. The handler registered on every MonsterAI's Awake applies the same aggro on
 * the owning client. ApplyAggro writes the target and expiry into the enemy's ZDO, and FindEnemy
 * returns that target until the expiry passes or the target is gone. ExpireTaunt then clears the
 * state and restores the prefab's circle interval.
 */
using System.Collections.Generic;
using Core;
using HarmonyLib;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark;

// Taunt nearby enemies to force them to focus the caster. Aggro is
// applied on the enemy's owning client (vanilla aggro is owner-side and not
// broadcast), so the owner remote-invokes anyone who still holds ownership.
// A per-enemy expiry + target written into ZDO holds the override for
// AggroLockDuration; FindEnemy consults that state first and falls through to
// vanilla once it lapses. Vanilla still drives tracking, alerts, and
// broadcast — only the target selection is forced.
public static class BulwarkWardenPatch
{
    private const string RpcName = "TT_Warden";

    // How long a taunt holds an enemy's target.
    private const float AggroLockDuration = 10f;

    private static readonly int WardenHash = "TT_Bulwark_Warden".GetStableHashCode();
    private static readonly int CooldownHash = "TT_Bulwark_Warden_CD".GetStableHashCode();

    /// <summary>
    /// ZDOIDs are stored under a pair of hashes rather than one int key.
    /// </summary>
    private static readonly KeyValuePair<int, int> TauntTargetKey
        = ZDO.GetHashZDOID("bulwark_warden_taunt_target");
    private static readonly int TauntExpiryHash = "bulwark_warden_taunt_expiry".GetStableHashCode();

    /// <summary>
    /// Shared, reused buffer; it is cleared before each range query to avoid a new list per cast.
    /// </summary>
    private static readonly List<Character> _nearbyBuffer = [];

    public static void OnPlayerUpdatePostfix(Player instance)
    {
        if (instance != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime is null || !runtime.Cache.HasFlag("bulwark_warden")) return;

        if (!PatchGuards.TalentKeyDown(instance, KeyBindings.BulwarkWardenActivate)) return;
        if (!PatchGuards.IsTowerShieldEquipped(instance) && !PatchGuards.IsSledgeEquipped(instance)) return;

        var se = instance.GetSEMan();
        if (se is null) return;
        if (se.HaveStatusEffect(WardenHash) || se.HaveStatusEffect(CooldownHash)) return;
        // If the warden status effect can't be added, no enemy is taunted. Its presence also
        // blocks recasting.
        if (se.AddStatusEffect(WardenHash) == null) return;

        var radius = runtime.Cache.GetFloat("bulwark_warden_radius");
        ExecuteWarden(instance, radius);
    }

    private static void ExecuteWarden(Player player, float radius)
    {
        var playerZdoid = player.GetZDOID();
        var origin = player.transform.position;

        _nearbyBuffer.Clear();
        Character.GetCharactersInRange(origin, radius, _nearbyBuffer);

        // Counts enemies taunted here or sent the RPC. The shout shows only if at least one was
        // found.
        var affected = 0;
        foreach (var c in _nearbyBuffer)
        {
            if (!BaseAI.IsEnemy(player, c)) continue;
            if (c.GetBaseAI() is not MonsterAI ai) continue;
            var nview = c.m_nview;
            if (nview == null || !nview.IsValid()) continue;

            // The owner applies aggro directly; otherwise the owning client does it through the
            // RPC.
            if (nview.IsOwner()) ApplyAggro(ai, player);
            else nview.InvokeRPC(RpcName, playerZdoid);

            affected++;
        }

        if (affected > 0)
            player.Message(MessageHud.MessageType.Center, "$tt_bulwark_warden_shout");
    }

    [HarmonyPatch(typeof(MonsterAI), "Awake")]
    public static class RegisterWardenRpc
    {
        private static void Postfix(MonsterAI __instance)
        {
            var nview = __instance.m_nview;
            if (nview == null || !nview.IsValid()) return;

            var ai = __instance;
            nview.Register<ZDOID>(RpcName, (sender, playerZdoid) =>
            {
                if (ai == null || nview == null || !nview.IsValid()) return;
                // Ownership can change between sending and receiving, so the handler applies aggro
                // only if this client still owns the enemy.
                if (!nview.IsOwner()) return;

                // If the caster isn't loaded on the receiving client, nothing happens.
                var go = ZNetScene.instance.FindInstance(playerZdoid);
                if (go == null) return;
                var caster = go.GetComponent<Player>();
                if (caster==null) return;

                ApplyAggro(ai, caster);
            });
        }
    }

    private static void ApplyAggro(MonsterAI ai, Character target)
    {
        // Overwrites the AI's current target, last known position and static target so it heads
        // straight for the caster.
        ai.m_targetCreature = target;
        ai.m_lastKnownTargetPos = target.transform.position;
        ai.m_beenAtLastPos = false;
        ai.m_targetStatic = null;
        ai.SetAlerted(true);

        var zdo = ai.m_nview.GetZDO();
        zdo.Set(TauntTargetKey, target.GetZDOID());
        // Network time plus 10 seconds. For example, a taunt at 1000 s holds until 1010 s.
        zdo.Set(TauntExpiryHash, (float)(ZNet.instance.GetTimeSeconds() + AggroLockDuration));

        // Zeroing the circle interval is undone by ExpireTaunt, which copies the prefab's value
        // back.
        ai.m_circleTargetInterval = 0f;
    }

    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.FindEnemy))]
    public static class AggroLockPatch
    {
        private static bool Prefix(BaseAI __instance, ref Character? __result)
        {
            var nview = __instance.m_nview;
            if (nview == null || !nview.IsValid()) return true;

            var zdo = nview.GetZDO();
            // Returning true lets vanilla FindEnemy run. That happens when there is no taunt
            // expiry, or an expiry of zero or less from a cleared taunt.
            if (!zdo.GetFloat(TauntExpiryHash, out var expiry) || expiry <= 0f) return true;

            var ai = __instance as MonsterAI;

            if (ZNet.instance.GetTimeSeconds() > expiry)
            {
                ExpireTaunt(ai, zdo);
                return true;
            }

            var go = ZNetScene.instance.FindInstance(zdo.GetZDOID(TauntTargetKey));
            var target = go != null ? go.GetComponent<Character>() : null;
            // A missing or dead target ends the taunt early and hands control back to vanilla.
            if (target == null || target.IsDead())
            {
                ExpireTaunt(ai, zdo);
                return true;
            }

            if (ai != null) ai.m_circleTargetInterval = 0f;

            // Forces the taunt target as the result and skips vanilla FindEnemy.
            __result = target;
            return false;
        }

        private static void ExpireTaunt(MonsterAI? ai, ZDO zdo)
        {
            if (ai != null)
            {
                // The default circle interval comes from this enemy's prefab MonsterAI. If the
                // prefab has none, the zeroed value stays.
                var prefab = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
                var prefabAi = prefab != null ? prefab.GetComponent<MonsterAI>() : null;
                if (prefabAi != null) ai.m_circleTargetInterval = prefabAi.m_circleTargetInterval;
            }

            Core.ZdoValues.ClearFloat(zdo, TauntExpiryHash);
            // Writes the target only when one is still set, which avoids a redundant ZDO write.
            if (!zdo.GetZDOID(TauntTargetKey).IsNone())
                zdo.Set(TauntTargetKey, ZDOID.None);
        }
    }
}
