using System;
using System.Collections.Generic;


namespace Core
{
    public static class TalentRebuildService
    {
        private static int _lastCacheVersion;

        public static void Rebuild(TalentRuntime rt)
        {
            if (rt?.Player == null) return;

            // Built from committed ranks only; staged ranks have no effect until ApplyDraft.
            rt.Cache = BuildCache(rt.State.Ranks.Keys, id => rt.State.Ranks.TryGetValue(id, out int r) ? r : 0);
            rt.IsDirty = false;
            // Taken from one counter on every rebuild, so no two caches share a version, not even
            // those of two characters, and consumers can detect a new cache by comparing versions.
            rt.CacheVersion = ++_lastCacheVersion;
            
            // Must follow the cache assignment, since the sync reads rt.Cache.
            TalentPassivesService.SyncToPlayer(rt);
            
            ZdoSyncService.Sync(rt);
        }

        public static TalentCache BuildCache(IEnumerable<string> talentIds, Func<string, int> getRank)
        {
            var cache = TalentCache.CreateDefault();

            // Sector amplifiers are deferred: applied against the subtotal of the
            // minor talents of their sector. Keyed by sector + float key, because several
            // effects in a sector can amplify the same accumulator and must share one source count.
            var amplifierSources = new Dictionary<(string SectorId, string Key), int>();
            var amplifierEffect = new Dictionary<(string SectorId, string Key), ISectorAmplifierEffect>();

            foreach (var id in talentIds)
            {
                int rank = getRank(id);
                if (rank <= 0) continue;

                // The rank stays in State; only its effects are skipped.
                if (!TalentRegistry.TryGet(id, out var def)) continue; // Orphan talent

                foreach (var effect in def.Effects)
                {
                    if (effect is ISectorAmplifierEffect amp)
                    {
                        var ampKey = (def.SectorId, amp.CacheKey);
                        amplifierSources.TryGetValue(ampKey, out int existing);
                        // Counts talents, not ranks: each owned talent with this amplifier adds 1
                        // whatever its rank.
                        amplifierSources[ampKey] = existing + 1;
                        // The first amplifier seen for a key supplies GetBonus for the whole
                        // group.
                        if (!amplifierEffect.ContainsKey(ampKey)) amplifierEffect[ampKey] = amp;
                        continue;
                    }

                    effect.Apply(cache, rank);
                }
            }

            foreach (var kvp in amplifierSources)
            {
                var (sectorId, key) = kvp.Key;
                int sourceCount = kvp.Value;

                // The subtotal comes from a separate pass over every registered minor in the
                // sector, using the same getRank.
                float subtotal = GetSectorMinorSubtotal(getRank, sectorId, key, out _);
                float bonus = amplifierEffect[kvp.Key].GetBonus(subtotal, sourceCount);
                if (bonus != 0f) cache.AddFloat(key, bonus, 0f);
            }

            return cache;
        }

        /// <summary>
        /// Sum of a float key contributed by the minor talents of one sector at the given ranks.
        /// A sector's minors pool into one subtotal; its amplifier then reads that subtotal.
        /// </summary>
        public static float GetSectorMinorSubtotal(Func<string, int> getRank, string sectorId, string cacheKey, out int sourceCount)
        {
            sourceCount = 0;
            if (getRank == null) return 0f;

            // A scratch cache keeps the subtotal apart from the cache being built.
            var cache = TalentCache.CreateDefault();

            foreach (var def in TalentRegistry.All)
            {
                // Only Minor-tier talents count toward the subtotal, so Mid and Keystone effects
                // are never amplified.
                if (def.Tier != NodeTier.Minor || def.SectorId != sectorId) continue;

                int rank = getRank(def.Id);
                if (rank <= 0) continue;

                float before = cache.GetFloat(cacheKey, 0f);
                foreach (var effect in def.Effects) effect.Apply(cache, rank);
                // sourceCount counts the minors whose effects changed the key's value.
                if (cache.GetFloat(cacheKey, 0f) != before) sourceCount++;
            }

            return cache.GetFloat(cacheKey, 0f);
        }
    }
}
