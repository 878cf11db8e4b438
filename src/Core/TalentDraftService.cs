using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Staged ranks sit in DraftRanks on top of committed State.Ranks until ApplyDraft. The budget
    /// already counts them as spent.
    /// </summary>
    public static class TalentDraftService
    {
        /// <summary>
        /// Stage one more unspent rank of <paramref name="talentId"/>.
        /// <see cref="TalentUnlockService.CanUnlock"/> vetoes what the current state rejects.
        /// Returns false when the stage is refused.
        /// </summary>
        public static bool TryStage(Player player, string talentId, out string reason)
        {
            TalentRegistry.TryGet(talentId, out var def);
            if (!TalentUnlockService.CanUnlock(player, null, def, out reason))
            {
                return false;
            }

            var rt = TalentRuntimeService.Get(player);
            rt.DraftRanks.TryGetValue(def.Id, out int pending);
            // One rank per successful call; a missing entry reads as 0.
            rt.DraftRanks[def.Id] = pending + 1;
            return true;
        }

        /// <summary>Stage ranks until the node is maxed or the budget/tree refuses.</summary>
        public static void StageAll(Player player, string talentId)
        {
            // Ends only when TryStage returns false, so termination rests on CanUnlock refusing.
            while (TryStage(player, talentId, out _)) { }
        }

        /// <summary>
        /// Stage the chosen node <em>and</em> any unranked nodes on the route leading to it, as
        /// one preview. Returns false when no route is found or nothing was staged.
        /// </summary>
        public static bool StageWithWay(Player player, string talentId)
        {
            if (player == null || string.IsNullOrEmpty(talentId)
                || !TalentRegistry.TryGet(talentId, out var def))
            {
                return false;
            }

            var rt = TalentRuntimeService.Get(player);
            if (rt == null)
            {
                return false;
            }

            // Remember the whole draft, so that afterwards we can tell whether anything changed.
            var before = new Dictionary<string, int>(rt.DraftRanks);
            // A route is sought only for an unranked target that cannot be unlocked directly.
            // Otherwise staging goes straight to StageAll.
            if (rt.GetEffectiveRank(def.Id) == 0
                && !TalentUnlockService.CanUnlock(player, rt, def, out _))
            {
                var route = new List<string>();
                if (!TalentRouteService.TryFind(player, rt, def.Id, route, out _))
                {
                    return false;
                }
                // Rungs come in route order, so each rung is staged before the next is checked.
                // Rungs already ranked, including the starting base, are skipped.
                foreach (var id in route)
                {
                    if (rt.GetEffectiveRank(id) > 0)
                    {
                        continue;
                    }
                    if (!TryStage(player, id, out _))
                    {
                        // A rung that cannot be staged does not forfeit the rungs that did stage:
                        // if what is left still differs from where we started, the draft moved
                        // and the panel should say so.
                        return !SameDraft(rt, before);
                    }
                }
            }
            // After the route, the target itself is staged as far as the budget and tree allow.
            StageAll(player, def.Id);
            return !SameDraft(rt, before);
        }

        private static bool SameDraft(TalentRuntime rt, Dictionary<string, int> draft)
        {
            // The comparison ignores order: equal counts plus every key matching its value.
            if (rt.DraftRanks.Count != draft.Count)
            {
                return false;
            }
            foreach (var kv in rt.DraftRanks)
            {
                if (!draft.TryGetValue(kv.Key, out int ranks) || ranks != kv.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool TryUnstage(Player player, string talentId)
        {
            if (player == null || string.IsNullOrEmpty(talentId))
            {
                return false;
            }

            var rt = TalentRuntimeService.Get(player);
            rt.DraftRanks.TryGetValue(talentId, out int pending);
            if (pending <= 0)
            {
                return false;
            }
            // The entry is removed at 1 instead of kept at 0, so DraftRanks never holds zero
            // entries and its Count means "something is staged".
            if (pending == 1)
            {
                rt.DraftRanks.Remove(talentId);
            }
            else
            {
                rt.DraftRanks[talentId] = pending - 1;
            }
            // Pruning runs after every removal, because the refund may strand other staged nodes.
            PruneUnreachableDraft(player, rt);
            return true;
        }

        /// <summary>Drop every pending rank of one talent, refunding the whole stake.</summary>
        public static bool TryUnstageAll(Player player, string talentId)
        {
            if (player == null || string.IsNullOrEmpty(talentId))
            {
                return false;
            }
            var rt = TalentRuntimeService.Get(player);
            if (!rt.DraftRanks.TryGetValue(talentId, out int pending) || pending <= 0)
            {
                return false;
            }
            rt.DraftRanks.Remove(talentId);
            PruneUnreachableDraft(player, rt);
            return true;
        }

        /// <summary>
        /// Removing a staged entry can cut the connections another staged node depends on,
        /// which would refund the entry while leaving the dependent's cost behind. Unstage
        /// what is no longer reachable in the hypothetical tree.
        /// </summary>
        private static void PruneUnreachableDraft(Player player, TalentRuntime rt)
        {
            // Committed and staged ids together are the tree the reachability check sees.
            var talents = new HashSet<string>(rt.State.Ranks.Keys);
            talents.UnionWith(rt.DraftRanks.Keys);
            var reachable = TalentConnectionService.ComputeReachable(player, talents, enforceSkillGates: true);

            // Ids are collected first and removed afterwards; removing inside the foreach would
            // throw on the modified dictionary.
            var unreachable = new List<string>();
            foreach (var kv in rt.DraftRanks)
            {
                if (kv.Value > 0 && !reachable.Contains(kv.Key))
                {
                    unreachable.Add(kv.Key);
                }
            }
            foreach (var id in unreachable)
            {
                rt.DraftRanks.Remove(id);
            }
        }

        public static bool HasPendingDraft(Player player)
        {
            if (player == null) return false;
            var rt = TalentRuntimeService.GetCached(player);
            return rt != null && rt.DraftRanks.Count > 0;
        }

        /// <summary>Budget cost of everything staged, at each node's own tier.</summary>
        public static int GetPendingCost(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.GetCached(player);
            if (rt == null) return 0;

            int cost = 0;
            // Only staged ranks count here. For example, 2 Mid ranks and 1 Keystone rank cost 2*2
            // + 4 = 8.
            foreach (var kv in rt.DraftRanks)
            {
                if (kv.Value <= 0) continue;
                if (TalentRegistry.TryGet(kv.Key, out var def))
                    cost += kv.Value * TalentPointBudgetService.CostFor(def.Tier);
            }
            return cost;
        }

        public static void ResetDraft(Player player)
        {
            if (player == null) return;
            var rt = TalentRuntimeService.GetCached(player);
            // GetCached may return null; a reset never creates a runtime.
            rt?.DraftRanks.Clear();
        }

        /// <summary>
        /// Commit the draft into permanent state. Prunes unreachable entries first.
        /// </summary>
        public static void ApplyDraft(Player player)
        {
            if (player == null) return;
            var rt = TalentRuntimeService.GetCached(player);
            if (rt == null || rt.DraftRanks.Count == 0) return;

            // Pruning before commit keeps unreachable ranks from ever becoming permanent.
            PruneUnreachableDraft(player, rt);
            if (rt.DraftRanks.Count == 0) return;

            foreach (var kv in rt.DraftRanks)
            {
                if (kv.Value <= 0) continue;
                rt.State.Ranks.TryGetValue(kv.Key, out int current);
                // Staged ranks add onto committed ranks: 1 committed plus 2 staged commits as 3.
                rt.State.Ranks[kv.Key] = current + kv.Value;
            }

            // The draft must clear before saving, since GetEffectiveRank sums both maps and would
            // otherwise count the moved ranks twice.
            rt.DraftRanks.Clear();
            TalentRuntimeService.CommitAndSave(rt);
        }
    }
}
