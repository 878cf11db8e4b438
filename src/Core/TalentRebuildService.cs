using System;
using System.Collections.Generic;


namespace Core
{
    public static class TalentRebuildService
    {
        public static void Rebuild(TalentRuntime rt)
        {
            if (rt?.Player == null) return;

            // Built from committed ranks only; staged ranks have no effect until ApplyDraft.
            rt.Cache = BuildCache(rt.State.Ranks.Keys, id => rt.State.Ranks.TryGetValue(id, out int r) ? r : 0);
            rt.IsDirty = false;
            // Bumped on every rebuild so consumers can detect a new cache by comparing versions.
            rt.CacheVersion++;
            
            // Must follow the cache assignment, since the sync reads rt.Cache.
            TalentPassivesService.SyncToPlayer(rt);
            
            ZdoSyncService.Sync(rt);
        }

        public static TalentCache BuildCache(IEnumerable<string> talentIds, Func<string, int> getRank)
        {
            var cache = TalentCache.CreateDefault();

            foreach (var id in talentIds)
            {
                int rank = getRank(id);
                if (rank <= 0) continue;

                // The rank stays in State; only its effects are skipped.
                if (!TalentRegistry.TryGet(id, out var def)) continue; // Orphan talent

                foreach (var effect in def.Effects)
                {
                    effect.Apply(cache, rank);
                }
            }

            return cache;
        }
    }
}
