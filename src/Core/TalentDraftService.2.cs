namespace Core
{
    /// <summary>
    /// Stages ranks on a local draft, and applies or discards it. Costs come from
    /// TalentPointBudgetService.
    /// </summary>
    public static class TalentDraftService
    {
        /// <summary>Stage one more rank as draft.</summary>
        public static bool TryStage(Player player, string talentId, out string reason)
        {
            // The TryGet result is ignored. A missing def reaches CanUnlock as null, and def.Id is
            // read only after CanUnlock passes.
            TalentRegistry.TryGet(talentId, out TalentDefinition def);
            if (!TalentUnlockService.CanUnlock(player, null, def, out reason))
                return false;

            var rt = TalentRuntimeService.Get(player);
            int current = rt.DraftRanks.TryGetValue(def.Id, out int draft) ? draft : 0;
            // Only DraftRanks grows. State.Ranks and the cache stay untouched until ApplyDraft
            // runs.
            rt.DraftRanks[def.Id] = current + 1;
            return true;
        }

        /// <summary>Stages repeatedly until max rank or a gating reason bites.</summary>
        public static void StageAll(Player player, string talentId)
        {
            // Ends only when TryStage refuses, so CanUnlock must refuse at max rank or when points
            // run out, or this never returns.
            while (TryStage(player, talentId, out _)) { }
        }

        /// <summary>Undo one draft rank, then drop staged ranks that are no longer reachable.</summary>
        public static bool TryUnstage(Player player, string talentId)
        {
            if (player == null || string.IsNullOrEmpty(talentId)) return false;
            var rt = TalentRuntimeService.Get(player);
            int draft = rt.DraftRanks.TryGetValue(talentId, out int d) ? d : 0;
            if (draft <= 0) return false;
            // The key is removed at zero so that DraftRanks.Count stays a true "pending" test.
            if (draft == 1) rt.DraftRanks.Remove(talentId);
            else rt.DraftRanks[talentId] = draft - 1;
            // Removing a rank can cut off nodes that were staged through it, so they are dropped
            // too.
            PruneUnreachableDraft(player, rt);
            return true;
        }

        /// <summary>Clears every staged rank of one talent, no matter how deep.</summary>
        public static bool TryUnstageAll(Player player, string talentId)
        {
            if (player == null || string.IsNullOrEmpty(talentId)) return false;
            var rt = TalentRuntimeService.Get(player);
            if (!rt.DraftRanks.TryGetValue(talentId, out int draft) || draft <= 0) return false;
            rt.DraftRanks.Remove(talentId);
            PruneUnreachableDraft(player, rt);
            return true;
        }

        /// <summary>Drops staged ranks on nodes that are no longer reachable,
        /// so a rollback never leaves unreachable draft behind.</summary>
        static void PruneUnreachableDraft(Player player, TalentRuntime rt)
        {
            // Reachability is computed over committed plus staged ids, so a staged node may hang
            // off either.
            var combined = new System.Collections.Generic.HashSet<string>(rt.State.Ranks.Keys);
            combined.UnionWith(rt.DraftRanks.Keys);

            var reachable = TalentConnectionService.ComputeReachable(player, combined, true);

            // Keys are copied first because entries are removed inside the loop.
            var staged = new System.Collections.Generic.List<string>(rt.DraftRanks.Keys);
            foreach (var id in staged)
            {
                if (!rt.DraftRanks.TryGetValue(id, out int rank) || rank <= 0) continue;
                if (reachable.Contains(id)) continue;
                rt.DraftRanks.Remove(id);
            }
        }

        /// <summary>Any staged rank pending apply.</summary>
        public static bool HasPendingDraft(Player player)
        {
            if (player == null) return false;
            // GetCached does not create or rebuild a runtime, so this query has no side effects.
            var rt = TalentRuntimeService.GetCached(player);
            return rt != null && rt.DraftRanks.Count > 0;
        }

        /// <summary>Sum of all staged draft costs, for the applied/draft X/Y header.</summary>
        public static int GetPendingCost(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.GetCached(player);
            if (rt == null) return 0;
            int cost = 0;
            foreach (var kvp in rt.DraftRanks)
            {
                if (kvp.Value <= 0) continue;
                if (TalentRegistry.TryGet(kvp.Key, out var def))
                    cost += kvp.Value * TalentPointBudgetService.CostFor(def.Tier);
            }
            return cost;
        }

        /// <summary>Discard every staged rank without touching applied state. No network, no save,
        /// no cache rebuild: the draft never left the client.</summary>
        public static void ResetDraft(Player player)
        {
            if (player == null) return;
            var rt = TalentRuntimeService.GetCached(player);
            rt?.DraftRanks.Clear();
        }

        public static void ApplyDraft(Player player)
        {
            if (player == null) return;

            var rt = TalentRuntimeService.GetCached(player);
            if (rt == null || rt.DraftRanks.Count == 0) return;

            // Defense in depth: TryStage only stages reachable nodes, but prune again
            // so nothing unreachable can ever commit to State.Ranks.
            PruneUnreachableDraft(player, rt);
            if (rt.DraftRanks.Count == 0) return;

            foreach (var kvp in rt.DraftRanks)
            {
                if (kvp.Value <= 0) continue;
                rt.State.Ranks.TryGetValue(kvp.Key, out int committed);
                // A draft rank adds to the committed rank. For example, committed 2 plus draft 1
                // gives 3.
                rt.State.Ranks[kvp.Key] = committed + kvp.Value;
            }

            // The draft is cleared before saving so the rebuild and the saved state do not count
            // the draft twice.
            rt.DraftRanks.Clear();
            TalentRuntimeService.CommitAndSave(rt);
        }
    }
}
