/*
 * Keeps one TalentRuntime per player id for the session. Get is the only method that creates one:
 * on first use it loads saved state, normalizes it and stores it. On every call it rebuilds the
 * cache while the runtime is dirty. HasTalent, GetValue and GetCached only read existing entries
 * and return fallbacks otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public static class TalentRuntimeService
    {
        private static readonly Dictionary<long, TalentRuntime> _runtimes = new();

        public static TalentRuntime Get(Player player)
        {
            long pid = player.GetPlayerID();
            if (!_runtimes.TryGetValue(pid, out var rt))
            {
                rt = new TalentRuntime
                {
                    Player = player,
                    Cache = TalentCache.CreateDefault(),
                    IsDirty = true
                };

                TalentPersistence.LoadInto(rt);
                TalentStateNormalizationService.Normalize(rt);

                _runtimes[pid] = rt;
            }
            else if (rt.Player != player)
            {
                // The same player id reached through a new Player object is rebound to that object
                // and rebuilt against it.
                rt.Player = player;
                rt.IsDirty = true;
            }

            // A dead player's runtime stays dirty and is rebuilt by a later Get once the player is
            // alive.
            if (rt.IsDirty && !player.IsDead())
            {
                TalentRebuildService.Rebuild(rt);
            }

            return rt;
        }

        public static void MarkDirty(Player player)
        {
            // Get may rebuild first; the flag is set again afterwards, so the next Get rebuilds
            // once more.
            var rt = Get(player);
            rt.IsDirty = true;
        }

        public static void CommitAndSave(TalentRuntime rt)
        {
            if (rt == null) return;
            rt.IsDirty = true;
            TalentRebuildService.Rebuild(rt);
            TalentPersistence.SaveFrom(rt);
        }

        public static bool HasTalent(Player player, string flagKey)
        {
            if (player == null) return false;
            long pid = player.GetPlayerID();
            return _runtimes.TryGetValue(pid, out var rt) && rt.Cache.HasFlag(flagKey);
        }

        public static float GetValue(Player player, string floatKey, float fallback = 0f)
        {
            if (player == null) return fallback;
            long pid = player.GetPlayerID();
            return _runtimes.TryGetValue(pid, out var rt) ? rt.Cache.GetFloat(floatKey, fallback) : fallback;
        }

        public static TalentRuntime GetCached(Player player)
        {
            if (player == null) return null;
            long pid = player.GetPlayerID();
            return _runtimes.TryGetValue(pid, out var rt) ? rt : null;
        }

        public static bool Remove(Player player)
        {
            if (player == null) return false;

            foreach (var kvp in _runtimes)
            {
                // Matches by Player reference, not by id; returning right after Remove keeps the
                // enumerator from advancing over the modified dictionary.
                if (kvp.Value.Player != player) continue;
                _runtimes.Remove(kvp.Key);
                return true;
            }

            return false;
        }
    }
}
