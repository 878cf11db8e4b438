using System.Collections.Generic;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

// Hunter's player side of Pack Leader: each tick finds the hunter's living followers inside
// Radius and gives the closest MaxFollowers of them SE_HunterPackLeader. A follower that
// leaves the radius drops the buff when the short SE times out.
namespace Talents.Hunter.Effects
{
    internal static class HunterPackLeaderEffect
    {
        public const float Radius = 30f;
        public const int MaxFollowers = 3;
        // The sweep interval doubles as the buff refresh.
        internal const float TickInterval = 1f;
        private static float _bonus;
        private static float _timer;
        private static readonly List<(float, Character)> _pack = new List<(float, Character)>();
        /// <summary>
        /// Hash of the same key registered with ZdoSyncService below; followers read it from their
        /// leader's ZDO.
        /// </summary>
        private static readonly int BonusKey = "hunter_pack_leader_damage_pct".GetStableHashCode();

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache =>
                _bonus = cache.GetFloat("hunter_pack_leader_damage_pct"));
            SE_TalentPassives.RegisterUpdate(OnUpdate);
            ZdoSyncService.RegisterFloat("hunter_pack_leader_damage_pct");
            // Any player with a positive Pack Leader value counts as a leader.
            LeaderTarget.RegisterLeader(player => TalentRuntimeService.GetValue(player, "hunter_pack_leader_damage_pct", 0f) > 0f);
            // The check reads the leader's synced value, not the local talent cache.
            LeaderTarget.RegisterFollower((_, leader) => leader.GetFloat(BonusKey, 0f) > 0f);
        }

        private static void OnUpdate(Character character, float dt)
        {
            // Without the talent the timer stops, so the first sweep after getting it runs right
            // away.
            if (_bonus <= 0f || character is not Player player)
                return;
            _timer -= dt;
            if (_timer > 0f)
                return;
            // Sweeps once per TickInterval; the buff's 1.5s lifetime lasts past one missed tick.
            _timer = TickInterval;
            var pos = player.transform.position;
            _pack.Clear();
            foreach (var follower in Character.GetAllCharacters())
            {
                if (!Followers.Follows(follower, player) || follower.IsDead())
                    continue;
                var dist = Vector3.Distance(follower.transform.position, pos);
                if (dist <= Radius)
                    _pack.Add((dist, follower));
            }
            // Sorted nearest first. With five followers in range, only the three closest get the
            // buff.
            _pack.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            for (var i = 0; i < _pack.Count && i < MaxFollowers; i++)
                _pack[i].Item2.GetSEMan().AddStatusEffect(SE_HunterPackLeader.Hash, true, 0, _bonus);
            // Emptied so the shared list keeps no character references between ticks.
            _pack.Clear();
        }
    }
}
