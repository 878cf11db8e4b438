using System;
using System.Collections.Generic;

namespace Core.Builds
{
    /// <summary>A build code read against today's tree.</summary>
    public sealed class ResolvedBuild
    {
        /// <summary>Talent id to the rank the build wants.</summary>
        public readonly Dictionary<string, int> Ranks = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Known talents whose entry no longer fits the tree (another tier, a rank past MaxRank).
        /// They stay out of Ranks and keep whatever is learned.
        /// </summary>
        public readonly HashSet<string> NotFitting = new HashSet<string>(StringComparer.Ordinal);
    }

    /// <summary>Turns the tree into code entries and code entries back into talents.</summary>
    public static class BuildResolver
    {
        /// <summary>Every registered talent with an effective rank (learned plus draft).</summary>
        public static List<BuildEntry> FromRuntime(TalentRuntime rt)
        {
            var entries = new List<BuildEntry>();
            if (rt == null) return entries;
            foreach (TalentDefinition def in TalentRegistry.All)
            {
                int rank = rt.GetEffectiveRank(def.Id);
                if (rank > 0) entries.Add(new BuildEntry(def.Id.GetStableHashCode(), (byte)def.Tier, (byte)rank));
            }
            return entries;
        }

        /// <summary>
        /// Maps each entry back to a registered talent by the hash of its id. Unknown hashes are
        /// dropped; a known talent fits when the tier matches and the rank is 1..MaxRank.
        /// </summary>
        public static ResolvedBuild Resolve(Player player, IReadOnlyList<BuildEntry> entries)
        {
            var build = new ResolvedBuild();
            if (entries == null) return build;
            var byHash = new Dictionary<int, TalentDefinition>();
            foreach (TalentDefinition def in TalentRegistry.All) byHash[def.Id.GetStableHashCode()] = def;
            foreach (BuildEntry entry in entries)
            {
                if (!byHash.TryGetValue(entry.IdHash, out TalentDefinition def)) continue;
                if (entry.Tier == (byte)def.Tier && entry.Rank >= 1 && entry.Rank <= def.MaxRank)
                    build.Ranks[def.Id] = entry.Rank;
                else
                    build.NotFitting.Add(def.Id);
            }
            return build;
        }
    }
}
