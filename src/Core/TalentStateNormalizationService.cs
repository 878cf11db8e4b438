/*
 * Cleans a loaded TalentState in a fixed order. It first drops blank keys and non-positive ranks,
 * then remaps migrated IDs. When the registry has entries, it also removes unknown IDs, clamps
 * ranks to each talent's maximum, and prunes talents that are no longer reachable in the
 * connection graph. Each step reports whether it changed anything; Normalize ORs these results,
 * stamps the current version, and marks the runtime dirty on any change. Every step collects keys
 * first and edits the rank map after its loop, since changing a dictionary while enumerating it
 * throws.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Normalizes loaded talent state against the live data registry.
    /// Handles obsolete IDs, invalid ranks, corrupted entries, and max-rank drift.
    /// </summary>
    public static class TalentStateNormalizationService
    {
        // Bump when talent IDs or semantics change in a backwards-incompatible way.
        public const int CurrentVersion = 1;

        public static bool Normalize(TalentRuntime rt)
        {
            if (rt == null || rt.State == null)
                return false;

            bool changed = false;

            // A null map from loading is replaced with an empty one, so every later step can
            // enumerate it.
            if (rt.State.Ranks == null)
                rt.State.Ranks = new Dictionary<string, int>();

            // 1) Remove invalid keys/ranks first.
            changed |= RemoveInvalidEntries(rt.State);

            // 2) Remap migrated IDs before registry checks.
            changed |= ApplyMigrations(rt.State);

            // 3) Clamp invalid/evicted values against active registry.
            if (TalentRegistry.Count > 0)
            {
                // These steps run only with a populated registry; with an empty one every TryGet
                // would fail and every saved talent would be removed as unknown.
                changed |= ClampAndRemoveUnknown(rt.State);
                changed |= PruneUnreachable(rt);
            }

            // Stamp the current version on older saves.
            if (rt.State.Version < CurrentVersion)
            {
                // A version stamp alone counts as a change, so an older save is marked dirty even
                // when its ranks were already clean.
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
            var invalidIds = new List<string>();

            foreach (var kvp in state.Ranks)
            {
                if (string.IsNullOrWhiteSpace(kvp.Key) || kvp.Value <= 0)
                    invalidIds.Add(kvp.Key);
            }

            foreach (string id in invalidIds)
            {
                state.Ranks.Remove(id);
                changed = true;
            }

            return changed;
        }

        private static bool ApplyMigrations(TalentState state)
        {
            bool changed = false;

            // Case-insensitive, so old IDs that map to the same new ID in different casing merge
            // into one entry with the higher rank; two old IDs at ranks 2 and 3 mapping to one new
            // ID give 3.
            var migrated = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var toRemove = new List<string>();

            foreach (var kvp in state.Ranks)
            {
                string oldId = kvp.Key;
                int rank = kvp.Value;

                if (string.IsNullOrWhiteSpace(oldId) || rank <= 0)
                    continue;

                if (!TalentMigrationCatalog.TryGetReplacement(oldId, out string newId))
                    continue;

                // A replacement that is blank, or equal to the old ID ignoring case, leaves the
                // entry where it is.
                if (string.IsNullOrWhiteSpace(newId) || string.Equals(oldId, newId, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (migrated.TryGetValue(newId, out int existing))
                    migrated[newId] = Math.Max(existing, rank);
                else
                    migrated[newId] = rank;

                toRemove.Add(oldId);
                changed = true;
            }

            foreach (string oldId in toRemove)
                state.Ranks.Remove(oldId);

            // Merge into existing state (keep highest rank if both exist).
            foreach (var pair in migrated)
            {
                // If the new ID is already saved, the higher rank wins: a saved rank 4 merged with
                // a migrated rank 3 stays 4.
                if (state.Ranks.TryGetValue(pair.Key, out int existing))
                    state.Ranks[pair.Key] = Math.Max(existing, pair.Value);
                else
                    state.Ranks[pair.Key] = pair.Value;
            }

            return changed;
        }

        private static bool ClampAndRemoveUnknown(TalentState state)
        {
            bool changed = false;

            var toRemove = new List<string>();
            var toClamp = new List<(string id, int oldRank, int newRank)>();

            foreach (var kvp in state.Ranks)
            {
                string id = kvp.Key;
                int rank = kvp.Value;

                if (rank <= 0)
                {
                    toRemove.Add(id);
                    changed = true;
                    continue;
                }

                if (!TalentRegistry.TryGet(id, out TalentDefinition def))
                {
                    toRemove.Add(id);
                    changed = true;
                    continue;
                }

                // A MaxRank of zero or below is treated as 1, so a known talent always keeps at
                // least one rank.
                int max = Math.Max(1, def.MaxRank);
                if (rank > max)
                {
                    // The tuple is filled as (id, max, saved rank), so below the stored value
                    // becomes the max and the log shows the saved rank, then the clamped one; a
                    // saved rank 7 with MaxRank 5 logs as id (7 -> 5).
                    toClamp.Add((id, max, rank));
                    changed = true;
                }
            }

            foreach (string id in toRemove)
                state.Ranks.Remove(id);

            var clampedMessages = new List<string>();
            foreach (var clamp in toClamp)
            {
                state.Ranks[clamp.id] = clamp.oldRank;
                clampedMessages.Add($"{clamp.id} ({clamp.newRank} -> {clamp.oldRank})");
            }

            if (toRemove.Count > 0)
                TalentTree.Plugin.Log.LogWarning("Removed obsolete/unknown talents from save: " + string.Join(", ", toRemove));

            if (clampedMessages.Count > 0)
                TalentTree.Plugin.Log.LogWarning("Clamped saved talent ranks: " + string.Join(", ", clampedMessages));

            return changed;
        }

        private static bool PruneUnreachable(TalentRuntime rt)
        {
            var state = rt.State;

            // Only saved IDs with a positive rank that the registry knows are checked, and the set
            // ignores case.
            var saved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in state.Ranks)
                if (kvp.Value > 0 && TalentRegistry.TryGet(kvp.Key, out _))
                    saved.Add(kvp.Key);

            if (saved.Count == 0)
                return false;

            // Skill gates are not enforced here, so only graph connections decide what is kept.
            var reachable = TalentConnectionService.ComputeReachable(rt.Player, saved, enforceSkillGates: false);
            // Equal counts are taken to mean every saved talent is reachable, and nothing is
            // removed.
            if (reachable.Count == saved.Count)
                return false;

            var removed = new List<string>();
            foreach (string id in saved)
            {
                if (!reachable.Contains(id))
                {
                    state.Ranks.Remove(id);
                    removed.Add(id);
                }
            }

            if (removed.Count > 0)
                TalentTree.Plugin.Log.LogWarning("Removed unreachable talents after graph update: " + string.Join(", ", removed));

            return removed.Count > 0;
        }
    }
}
