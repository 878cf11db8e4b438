/*
 * Keeps one TalentRuntime per player ID in a static map, creating it on first request by loading
 * the saved state and then normalizing it. Get is the only method that creates a runtime; it also
 * rebinds one to a new Player instance with the same ID and rebuilds it when dirty. MarkDirty and
 * CommitAndSave both work through the dirty flag. The cache accessors only read runtimes that
 * already exist, so they return their fallback until Get has run for that player.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public static class TalentRuntimeService
    {
        /// <summary>
        /// Keyed by GetPlayerID, so a new Player object with the same ID reuses the stored runtime.
        /// </summary>
        private static readonly Dictionary<long, TalentRuntime> _runtimes = new Dictionary<long, TalentRuntime>();
        public static TalentRuntime Get(Player player)
        {
            long id = player.GetPlayerID();
            if (!_runtimes.TryGetValue(id, out TalentRuntime rt))
            {
                rt = new TalentRuntime
                {
                    Player = player,
                    Cache = TalentCache.CreateDefault(),
                    IsDirty = true,
                };
                TalentPersistence.LoadInto(rt);
                // Normalization runs right after loading, before the runtime is stored or rebuilt,
                // so the first rebuild sees only cleaned ranks.
                TalentStateNormalizationService.Normalize(rt);

                _runtimes[id] = rt;
            }
            else if (rt.Player != player)
            {
                // The same ID under a new Player instance points the runtime at that object and
                // marks it dirty, so effects are rebuilt for it.
                rt.Player = player;
                rt.IsDirty = true;
            }

            // While the player is dead the rebuild is skipped and this code leaves the dirty flag
            // unchanged, so a later Get call does the rebuild.
            if (rt.IsDirty && !player.IsDead())
                TalentRebuildService.Rebuild(rt);

            return rt;
        }

        public static void MarkDirty(Player player)
        {
            Get(player).IsDirty = true;
        }

        /// <summary>
        /// Rebuild then save. Use after any mutation that should persist.
        /// </summary>
        public static void CommitAndSave(TalentRuntime rt)
        {
            if (rt == null)
                return;

            rt.IsDirty = true;
            TalentRebuildService.Rebuild(rt);
            TalentPersistence.SaveFrom(rt);
        }

        // ---- Cache accessors ----

        public static bool HasTalent(Player player, string flagKey)
        {
            if (player == null)
                return false;

            long id = player.GetPlayerID();
            // Reads only an existing runtime; an unknown ID yields false instead of creating one.
            return _runtimes.TryGetValue(id, out TalentRuntime rt) && rt.Cache.HasFlag(flagKey);
        }

        public static float GetValue(Player player, string floatKey, float fallback = 0f)
        {
            if (player == null)
                return fallback;

            long id = player.GetPlayerID();
            return _runtimes.TryGetValue(id, out TalentRuntime rt) ? rt.Cache.GetFloat(floatKey, fallback) : fallback;
        }

        public static TalentRuntime GetCached(Player player)
        {
            if (player == null)
                return null;
            long id = player.GetPlayerID();
            return _runtimes.TryGetValue(id, out var rt) ? rt : null;
        }

        public static bool Remove(Player player)
        {
            if (player == null)
                return false;

            // Matches the Player instance, not the ID: a runtime made while the player's ID was
            // not yet loaded holds the same instance, so every match goes. The foreach runs over a
            // copy, since removing from the dictionary being enumerated would throw.
            bool removed = false;
            foreach (var kvp in new List<KeyValuePair<long, TalentRuntime>>(_runtimes))
            {
                if (kvp.Value.Player == player)
                    removed |= _runtimes.Remove(kvp.Key);
            }

            return removed;
        }
    }
}
