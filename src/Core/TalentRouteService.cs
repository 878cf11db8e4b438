/*
 * Finds the cheapest chain of unranked nodes leading to an unranked target, for staging a whole
 * route at once. It runs a multi-source Dijkstra search: every ranked node is seeded at cost 0,
 * and every viable unranked entry point is seeded at its own tier cost. Each expansion adds the
 * neighbour's tier cost. Ties are broken by step count, then by id compared case-insensitively.
 * The returned route runs from its seed node to the target and can start with an already ranked
 * node.
 */
using System;
using System.Collections.Generic;
namespace Core
{
    /// <summary>
    /// Shortest effective route to an unranked target: ranked nodes form the base clusters, and
    /// every unranked node on a path has to be paid for at its tier cost.
    ///
    /// Dijkstra rather than a flat step count: two routes of different cost must not tie.
    /// </summary>
    public static class TalentRouteService
    {
        /// <summary>
        /// The route is cleared even on failure. False means one of four things: the runtime is
        /// null, the target is unknown, the target is already ranked, or no gated path reaches it.
        /// </summary>
        public static bool TryFind(Player player, TalentRuntime rt, string targetId, List<string> route, out int cost)
        {
            route.Clear();
            cost = 0;
            if (rt == null || string.IsNullOrEmpty(targetId)
                || !TalentRegistry.TryGet(targetId, out var target))
            {
                return false;
            }
            // An already-ranked target needs no route.
            if (rt.GetEffectiveRank(target.Id) > 0)
            {
                return false;
            }

            var best = new Dictionary<string, (int cost, int steps)>(StringComparer.OrdinalIgnoreCase);
            var previous = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The SortedSet serves as the priority queue. The id is part of each tuple because a
            // SortedSet discards an element that compares equal to one it already holds.
            var open = new SortedSet<(int cost, int steps, string id)>(Comparer<(int, int, string)>.Create(Compare));

            bool IsBase(TalentDefinition def)
            {
                return rt.GetEffectiveRank(def.Id) > 0;
            }

            bool Viable(TalentDefinition def)
            {
                // The target may fail gates here: CanUnlock names that blocker reason.
                return def == target || TalentConnectionService.CheckGates(player, def, out _);
            }

            void Visit(string id, int newCost, int steps, string from)
            {
                if (best.TryGetValue(id, out var existing))
                {
                    // Only a strictly better (cost, steps) pair replaces a known entry. The stale
                    // tuple is removed first, so each id sits in the open set at most once.
                    if (Compare((newCost, steps, id), (existing.cost, existing.steps, id)) >= 0)
                    {
                        return;
                    }
                    open.Remove((existing.cost, existing.steps, id));
                }
                best[id] = (newCost, steps);
                previous[id] = from;
                open.Add((newCost, steps, id));
            }

            foreach (var def in TalentRegistry.All)
            {
                if (IsBase(def))
                {
                    Visit(def.Id, 0, 0, null);
                }
                else if (TalentConnectionService.IsEntryPoint(def) && Viable(def))
                {
                    // A Minor entry point, for example, starts at cost 1 and step 1, because
                    // taking it costs its own rank.
                    Visit(def.Id, TalentPointBudgetService.CostFor(def.Tier), 1, null);
                }
            }

            while (open.Count > 0)
            {
                var (nodeCost, nodeSteps, nodeId) = open.Min;
                open.Remove((nodeCost, nodeSteps, nodeId));
                if (string.Equals(nodeId, target.Id, StringComparison.OrdinalIgnoreCase))
                {
                    cost = nodeCost;
                    // The walk follows previous back to a seed, whose predecessor is null, then
                    // the list is reversed. For example, base A at cost 0, then Minor B at 1, then
                    // Mid target C at 3 gives the route A, B, C with cost 3.
                    for (string cursor = nodeId; cursor != null; cursor = previous[cursor])
                    {
                        route.Add(cursor);
                    }
                    route.Reverse();
                    return true;
                }

                foreach (var nid in TalentConnectionService.GetNeighbors(nodeId))
                {
                    if (!TalentRegistry.TryGet(nid, out var neighbor))
                    {
                        continue;
                    }
                    // Ranked neighbours were seeded at cost 0 and can never be improved, so they
                    // are not revisited.
                    if (IsBase(neighbor))
                    {
                        continue;
                    }
                    if (!Viable(neighbor))
                    {
                        continue;
                    }
                    Visit(neighbor.Id, nodeCost + TalentPointBudgetService.CostFor(neighbor.Tier), nodeSteps + 1, nodeId);
                }
            }

            return false;
        }

        private static int Compare((int cost, int steps, string id) a, (int cost, int steps, string id) b)
        {
            int byCost = a.cost.CompareTo(b.cost);
            if (byCost != 0)
            {
                return byCost;
            }
            int bySteps = a.steps.CompareTo(b.steps);
            return bySteps != 0 ? bySteps : String.Compare(a.id, b.id, StringComparison.OrdinalIgnoreCase);
        }
    }
}
