/*
 * Decides whether a talent's requirements are met and which talents could be reached from a pool.
 * The TalentRank atoms of every registered talent are turned into an undirected adjacency map.
 * That map is cached in static state and rebuilt lazily after the registry raises RegistryChanged
 * or InvalidateCache is called. AreMet combines the skill gates from CheckGates with a neighbour
 * test against the runtime's current ranks, while ComputeReachable runs a breadth-first search
 * from entry points that needs no runtime at all.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TalentTree;

namespace Core
{
    /// <summary>
    /// Core connectivity logic: skill gating, BFS reachable set, and entry-point tests.
    /// </summary>
    public static class TalentConnectionService
    {
        static TalentConnectionService()
        {
            // Any registry change only marks the cache stale; the rebuild happens on the next
            // lookup.
            TalentRegistry.RegistryChanged += () => _dirty = true;
        }

        // Adjacency cache

        private static Dictionary<string, HashSet<string>> _adjacency;
        private static bool _dirty = true;

        public static void RebuildAdjacency()
        {
            _adjacency = new Dictionary<string, HashSet<string>>();
            foreach (var def in TalentRegistry.All)
            {
                // Every registered talent gets an entry even without links, and ids named only as
                // neighbours get one too.
                if (!_adjacency.ContainsKey(def.Id))
                    _adjacency[def.Id] = new HashSet<string>();

                if (def.ConnectionRoot == null) continue;

                foreach (var atom in def.ConnectionRoot.EnumerateAtoms())
                {
                    // Skill atoms are gates, not edges.
                    if (atom.Kind != ConnectionKind.TalentRank) continue;
                    string neighbor = atom.TalentId;
                    if (string.IsNullOrEmpty(neighbor)) continue;

                    if (!_adjacency.TryGetValue(def.Id, out var setA))
                        _adjacency[def.Id] = setA = new HashSet<string>();
                    setA.Add(neighbor);

                    // Edges are stored both ways, so a talent is adjacent both to the talents it
                    // requires and to those that require it.
                    if (!_adjacency.TryGetValue(neighbor, out var setB))
                        _adjacency[neighbor] = setB = new HashSet<string>();
                    setB.Add(def.Id);
                }
            }
            _dirty = false;
        }

        public static void InvalidateCache()
        {
            // Nulling the map as well as setting the flag forces a rebuild on the next call.
            _adjacency = null;
            _dirty = true;
        }

        public static IEnumerable<string> GetNeighbors(string talentId)
        {
            EnsureAdjacency();
            if (_adjacency != null && _adjacency.TryGetValue(talentId, out var set))
                return set;
            // Unknown ids get an empty sequence rather than null.
            return Array.Empty<string>();
        }

        // Lookahead logic

        public static bool AreMet(Player player, TalentRuntime rt, TalentDefinition def)
        {
            return AreMet(player, rt, def, out _);
        }

        /// <summary>
        /// Met iff the skill gates pass and the talent is on the first ring
        /// or adjacent to a talent that is unlocked right now.
        /// </summary>
        public static bool AreMet(Player player, TalentRuntime rt, TalentDefinition def,
                                  out string reason)
        {
            reason = "";

            if (def == null || rt == null || rt.State == null)
            {
                reason = "No runtime.";
                return false;
            }

            // base gates
            if (!CheckGates(player, def, out reason)) return false;
            // Talents on ring 1 or lower need only the gates, not an unlocked neighbour.
            if (def.Ring <= 1) return true;

            return CheckNeighborhood(rt, def, out reason);
        }

        internal static bool CheckGates(Player player, TalentDefinition def, out string reason)
        {
            reason = "";
            if (def.IsPlaceholder)
            {
                reason = "Content follows in a later version.";
                return false;
            }
            if (def.ConnectionRoot == null) return true;

            foreach (var atom in def.ConnectionRoot.EnumerateAtoms())
            {
                if (atom.Kind != ConnectionKind.SkillLevel) continue;

                float current = GetSkillLevel(player, atom.SkillType);
                // A small tolerance absorbs float error, so level 9.99995 meets a requirement of
                // 10. Every skill atom in the tree must pass, however the expression combines
                // them, and the first failure gives the reason.
                if (current + 0.0001f < atom.SkillLevel)
                {
                    reason = $"Missing skill: {atom.SkillType} level {atom.SkillLevel}";
                    return false;
                }
            }

            return true;
        }

        private static bool CheckNeighborhood(TalentRuntime rt, TalentDefinition def, out string reason)
        {
            reason = "";

            EnsureAdjacency();
            // A talent with no edges counts as met.
            if (_adjacency == null || !_adjacency.TryGetValue(def.Id, out var neighbors) || neighbors.Count == 0)
                return true;

            foreach (string neighborId in neighbors)
            {
                // Any adjacent talent with a rank above zero is enough, in either edge direction;
                // the shape of the connection expression is not evaluated here.
                if (rt.GetEffectiveRank(neighborId) > 0) return true;
            }

            reason = "No unlocked neighbor talent.";
            return false;
        }

        // Reachable set (headless BFS)

        public static HashSet<string> ComputeReachable(Player player, IEnumerable<string> pool, bool enforceSkillGates)
        {
            var poolSet = new HashSet<string>(pool, StringComparer.OrdinalIgnoreCase);
            var reachable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var queue = new Queue<string>();

            foreach (string id in poolSet)
            {
                if (!TalentRegistry.TryGet(id, out var def)) continue;
                // Seeds are pool talents that are registered, pass the gates and count as entry
                // points; none of them needs to be unlocked.
                if (!PassesGates(player, def, enforceSkillGates) || !IsEntryPoint(def)) continue;
                if (reachable.Add(id)) queue.Enqueue(id);
            }

            while (queue.Count > 0)
            {
                string cur = queue.Dequeue();
                foreach (string nb in GetNeighbors(cur))
                {
                    if (reachable.Contains(nb)) continue;
                    // The search stays inside the pool and, when enforced, behind the gates; ring
                    // numbers matter only for choosing seeds.
                    if (!poolSet.Contains(nb)) continue;
                    if (!TalentRegistry.TryGet(nb, out var defNb)) continue;
                    if (!PassesGates(player, defNb, enforceSkillGates)) continue;
                    reachable.Add(nb);
                    queue.Enqueue(nb);
                }
            }

            return reachable;
        }

        // Entry points and skill level helper

        internal static bool IsEntryPoint(TalentDefinition def)
            => def.Ring <= 1 || !GetNeighbors(def.Id).Any();

        /// <summary>
        /// Returns the player's skill level for a skill name.
        /// </summary>
        /// <remarks>
        /// Returns 0 if the skill doesn't exist.
        /// </remarks>
        public static float GetSkillLevel(Player player, string skillTypeName)
        {
            if (player == null) return 0f;
            if (string.IsNullOrWhiteSpace(skillTypeName)) return 0f;
            // Parsing ignores case, and a name that matches no SkillType value gives 0.
            if (Enum.TryParse(skillTypeName, ignoreCase: true, out Skills.SkillType skill))
                return player.GetSkillLevel(skill);
            return 0f;
        }

        // Internal helpers

        private static void EnsureAdjacency()
        {
            // Rebuilds when the map was never built, was invalidated, or the registry changed.
            if (_adjacency == null || _dirty) RebuildAdjacency();
        }

        /// <summary>
        /// With enforcement off every talent passes, placeholders included.
        /// </summary>
        private static bool PassesGates(Player player, TalentDefinition def, bool enforceSkillGates)
            => !enforceSkillGates || CheckGates(player, def, out _);
    }
}
