/*
 * Repairs a stored talent state so it fits the current talent registry and graph, and reports
 * whether anything changed. Normalize runs its passes in order. It first drops entries with a
 * blank id or a rank of 0 or less, then renames migrated ids. Only when the registry holds talents
 * does it then drop unknown ids, cap ranks at each talent's MaxRank and remove investments that
 * are no longer reachable. Each pass gathers keys during its loop and edits Ranks afterwards,
 * because a dictionary cannot change while it is enumerated. Any change, a version bump included,
 * marks the runtime dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class TalentStateNormalizationService
    {
        public const int CurrentVersion = 1;

        /// <summary>
        /// Normalizes the runtime talent state against the current registry and resolved graph edges.
        /// Removes invalid/obsolete talents, clamps ranks, and prunes unreachable investments.
        /// </summary>
        public static bool Normalize(TalentRuntime rt)
        {
            // A missing runtime or state is reported as no change, not as an error.
            if (rt == null || rt.State == null)
                return false;

            // A null Ranks becomes an empty dictionary so that every pass can enumerate it; this
            // alone does not count as a change.
            if (rt.State.Ranks == null)
                rt.State.Ranks = new Dictionary<string, int>();

            bool changed = false;
            changed |= RemoveInvalidEntries(rt.State);
            // Migrations run after invalid entries are gone and before the registry passes, so
            // renamed ids are then checked and capped like any other id.
            changed |= ApplyMigrations(rt.State);

            // These passes are skipped while the registry is empty, so ids are never judged
            // against a registry that holds no talents.
            if (TalentRegistry.Count > 0)
            {
                changed |= ClampAndRemoveUnknown(rt.State);
                changed |= PruneUnreachable(rt);
            }

            // An older version is bumped, and that alone counts as a change, so an old save is
            // marked dirty even when its ranks needed no repair.
            if (rt.State.Version < CurrentVersion)
            {
                rt.State.Version = CurrentVersion;
                changed = true;
            }

            if (changed)
                rt.IsDirty = true;

            return changed;
        }

        private static bool RemoveInvalidEntries(TalentState state)
        {
            bool changed = false;
            var invalid = new List<string>();

            foreach (var kv in state.Ranks)
            {
                if (string.IsNullOrWhiteSpace(kv.Key) || kv.Value <= 0)
                    invalid.Add(kv.Key);
            }

            foreach (var key in invalid)
            {
                state.Ranks.Remove(key);
                changed = true;
            }

            return changed;
        }

        private static bool ApplyMigrations(TalentState state)
        {
            bool changed = false;
            // Case-insensitive, so old ids whose replacements differ only in letter case merge
            // into one entry.
            var migratedValues = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var consumedKeys = new List<string>();

            foreach (var kv in state.Ranks)
            {
                string raw = kv.Key;
                int rank = kv.Value;

                if (string.IsNullOrWhiteSpace(raw) || rank <= 0)
                    continue;

                if (!TalentMigrationCatalog.TryGetReplacement(raw, out string replacement))
                    continue;

                // A blank replacement, or one equal to the old id when case is ignored, leaves the
                // entry where it is.
                if (string.IsNullOrWhiteSpace(replacement) ||
                    string.Equals(raw, replacement, StringComparison.OrdinalIgnoreCase))
                    continue;

                // Several old ids that map to one replacement keep the highest rank, not the sum:
                // ranks 2 and 3 give 3.
                if (migratedValues.TryGetValue(replacement, out int existing))
                    migratedValues[replacement] = Math.Max(existing, rank);
                else
                    migratedValues[replacement] = rank;

                consumedKeys.Add(raw);
                changed = true;
            }

            foreach (var key in consumedKeys)
                state.Ranks.Remove(key);

            foreach (var kv in migratedValues)
            {
                // An id already in the save keeps the higher of its own rank and the migrated one:
                // a saved 1 and a migrated 3 give 3.
                if (state.Ranks.TryGetValue(kv.Key, out int current))
                    state.Ranks[kv.Key] = Math.Max(current, kv.Value);
                else
                    state.Ranks[kv.Key] = kv.Value;
            }

            return changed;
        }

        private static bool ClampAndRemoveUnknown(TalentState state)
        {
            bool changed = false;
            var toRemove = new List<string>();
            var clamped = new List<(string id, int from, int to)>();

            foreach (var kv in state.Ranks)
            {
                var id = kv.Key;
                var rank = kv.Value;

                if (rank <= 0)
                {
                    toRemove.Add(id);
                    changed = true;
                    continue;
                }

                if (!TalentRegistry.TryGet(id, out var def))
                {
                    toRemove.Add(id);
                    changed = true;
                    continue;
                }

                // A MaxRank of 0 or less is treated as 1, so a saved rank of 4 on such a talent is
                // cut to 1.
                var cap = Math.Max(1, def.MaxRank);
                if (rank > cap)
                {
                    // The tuple stores the cap in from and the saved rank in to; the loop below
                    // writes the cap into Ranks and logs saved -> cap, for example "id (5 -> 3)".
                    clamped.Add((id, cap, rank));
                    changed = true;
                }
            }

            foreach (var id in toRemove)
                state.Ranks.Remove(id);

            var clampedDetails = new List<string>();
            foreach (var c in clamped)
            {
                state.Ranks[c.id] = c.from;
                clampedDetails.Add($"{c.id} ({c.to} -> {c.from})");
            }

            if (toRemove.Count > 0)
                Jotunn.Logger.LogWarning($"Removed obsolete/unknown talents from save: {string.Join(", ", toRemove)}");

            if (clampedDetails.Count > 0)
                Jotunn.Logger.LogWarning($"Clamped saved talent ranks: {string.Join(", ", clampedDetails)}");

            return changed;
        }

        private static bool PruneUnreachable(TalentRuntime rt)
        {
            var state = rt.State;
            var invested = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var kv in state.Ranks)
            {
                if (kv.Value > 0 && TalentRegistry.TryGet(kv.Key, out _))
                    invested.Add(kv.Key);
            }

            // With nothing invested, nothing can be unreachable.
            if (invested.Count == 0)
                return false;

            var reachable = TalentConnectionService.ComputeReachable(rt.Player, invested, false);
            // When the reachable set has as many entries as the invested set, the pass stops
            // without checking ids one by one.
            if (reachable.Count == invested.Count)
                return false;

            var pruned = new List<string>();
            foreach (var id in invested)
            {
                if (reachable.Contains(id))
                    continue;

                // An id missing from the reachable set loses its whole rank, not just one.
                state.Ranks.Remove(id);
                pruned.Add(id);
            }

            if (pruned.Count > 0)
                Jotunn.Logger.LogWarning($"Removed unreachable talents after graph update: {string.Join(", ", pruned)}");

            return pruned.Count > 0;
        }
    }
}
