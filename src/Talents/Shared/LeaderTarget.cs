/*
 * Talents register predicates that decide who leads and which follower ZDOs answer to which
 * leader. When the local leading player damages a live, untamed non-player, its ZDOID is stored on
 * his ZDO and the followers this client owns get their target timer reset. On whichever client
 * runs a tamed follower's MonsterAI, the FindEnemy postfix reads that ZDOID back and swaps in the
 * stored enemy when it passes the range and enemy checks.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Talents.Shared;

// The enemy a leading player last struck, written to his ZDO so that his tamed followers
// pick it as their target.
internal static class LeaderTarget
{
    internal const float TargetRange = 30f;

    /// <summary>
    /// Hashed once into the key pair that ZDO.Set and GetZDOID take for a ZDOID value.
    /// </summary>
    private static readonly KeyValuePair<int, int> TargetKey = ZDO.GetHashZDOID("tt_leader_target");

    /// <summary>
    /// With nothing registered, Leads and Follows both return false and the feature stays inert.
    /// </summary>
    private static readonly List<Func<Player, bool>> _leaders = new();
    private static readonly List<Func<ZDO, ZDO, bool>> _followers = new();

    /// <summary>
    /// Gives write access to MonsterAI's private target timer, which SearchAgain zeroes.
    /// </summary>
    private static readonly AccessTools.FieldRef<MonsterAI, float> UpdateTargetTimer =
        AccessTools.FieldRefAccess<MonsterAI, float>("m_updateTargetTimer");

    public static void RegisterLeader(Func<Player, bool> leads) => _leaders.Add(leads);
    public static void RegisterFollower(Func<ZDO, ZDO, bool> follows) => _followers.Add(follows);

    public static void OnCharacterDamagePrefix(Character target, HitData hit)
    {
        if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;
        if (target.IsPlayer() || target.IsTamed() || target.IsDead()) return;

        var leaderZdo = player.m_nview != null ? player.m_nview.GetZDO() : null;
        var targetId = target.GetZDOID();
        // An unchanged target is skipped so repeated hits on one enemy don't rewrite the ZDO or
        // rescan characters; the predicate check runs last.
        if (leaderZdo == null || leaderZdo.GetZDOID(TargetKey) == targetId || !Leads(player)) return;

        leaderZdo.Set(TargetKey, targetId);
        SearchAgain(player, leaderZdo);
    }

    private static bool Leads(Player player)
    {
        foreach (var leads in _leaders)
            if (leads(player)) return true;

        return false;
    }

    private static bool Follows(ZDO followerZdo, ZDO leaderZdo)
    {
        foreach (var follows in _followers)
            if (follows(followerZdo, leaderZdo)) return true;

        return false;
    }

    // The followers this client owns look for a target again right away.
    private static void SearchAgain(Player leader, ZDO leaderZdo)
    {
        foreach (var character in Character.GetAllCharacters())
        {
            if (!character.IsTamed() || character.m_nview == null || !character.m_nview.IsOwner()) continue;
            // Needs both the ZDO name match and at least one registered follower predicate.
            if (!Followers.Follows(character, leader) || !Follows(character.m_nview.GetZDO(), leaderZdo)) continue;

            if (character.GetBaseAI() is MonsterAI monsterAi) UpdateTargetTimer(monsterAi) = 0f;
        }
    }

    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.FindEnemy))]
    static class FindEnemyPatch
    {
        static void Postfix(BaseAI __instance, Character ___m_character, ref Character __result)
        {
            if (___m_character == null || !___m_character.IsTamed()) return;
            if (__instance is not MonsterAI monsterAi) return;

            var leaderZdo = Followers.LeaderZdo(___m_character);
            // Leader ZDO comes from the s_follow name, so a follower of an absent player gets
            // nothing.
            if (leaderZdo == null || !LeaderTarget.Follows(___m_character.m_nview.GetZDO(), leaderZdo)) return;

            var targetId = leaderZdo.GetZDOID(TargetKey);
            if (targetId.IsNone() || ZNetScene.instance == null) return;

            var instance = ZNetScene.instance.FindInstance(targetId);
            var target = instance != null ? instance.GetComponent<Character>() : null;
            // The stored enemy may have died or be unloaded since it was written, so it is checked
            // again here.
            if (target == null || target.IsDead() || !monsterAi.IsEnemy(target)) return;

            var position = target.transform.position;
            // Beyond 30 units from the follower the game's own pick stands.
            if (Vector3.Distance(position, ___m_character.transform.position) > TargetRange) return;

            var followTarget = monsterAi.GetFollowTarget();
            // With a follow target and an alert range of 20, an enemy 25 units from that follow
            // target is ignored so followers aren't pulled away from it.
            if (followTarget != null && Vector3.Distance(position, followTarget.transform.position) > monsterAi.m_alertRange) return;

            // Replaces FindEnemy's pick; every early return keeps the original result.
            __result = target;
        }
    }
}
