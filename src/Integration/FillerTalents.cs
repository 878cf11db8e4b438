using System;
using System.Collections.Generic;
using Core;
using TalentTree;

namespace Integration
{
    /// <summary>
    /// Lets a content mod add placeholder ("Filler") talents to sectors that will receive real content
    /// later.
    /// 
    /// A Filler talent is an ordinary <see cref="TalentRegistry"/> entry. <see cref="ClearAll"/> removes every filler talent that was
    /// registered via this class.
    /// 
    /// Each Sector / Ring is its own chain - no cross-sector dependencies.
    /// </summary>
    public static class FillerTalents
    {
        /// <summary>
        /// Full ids from every Populate call since the last ClearAll. Add never checks for
        /// duplicates, so a sector populated twice records its ids twice.
        /// </summary>
        private static readonly List<string> _registeredIds = new List<string>();
        /// <summary>
        /// Node index 0..15 maps to a..p. Higher indices use "x" plus the index, e.g. index 16
        /// gives "x16".
        /// </summary>
        private static readonly string[] _letters = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p" };

        /// <summary>Same as <see cref="Populate(string, int[], bool)"/>, but using the same number of nodes for every ring.</summary>
        public static void Populate(string sectorId, int rings, int nodesPerRing, bool chain = true)
        {
            // rings 0 gives an empty array, which the overload below rejects with a warning.
            int[] counts = new int[rings];
            for (int i = 0; i < rings; i++)
                counts[i] = nodesPerRing;

            Populate(sectorId, counts, chain);
        }

        /// <summary>
        /// Adds <c>counts[0]</c> filler talents to ring 1, <c>counts[1]</c> to ring 2, and so on (array index = rings).
        /// When <paramref name="chain"/> is true, each ring's nodes are chained to the nodes of the ring inside them.
        /// Set it to false to scatter them without links.
        /// 
        /// Each Sector chains on its own.
        /// </summary>
        public static void Populate(string sectorId, int[] counts, bool chain = true)
        {
            if (string.IsNullOrWhiteSpace(sectorId))
            {
                Plugin.Log.LogWarning("FillerTalents: sectorId must not be empty.");
                return;
            }
            if (counts == null || counts.Length == 0)
            {
                Plugin.Log.LogWarning("FillerTalents: counts array is empty.");
                return;
            }

            // A missing sector is registered rather than refused, so a typo in sectorId creates a
            // new sector.
            if (!SectorRegistry.Exists(sectorId))
            {
                Plugin.Log.LogWarning($"FillerTalents: sector \"{sectorId}\" not registered. Auto-registering.");
                SectorRegistry.Register(sectorId);
            }

            // Every filler goes into the sector's "main_wheel" bucket with default rank 3. Nothing
            // reaches the registry until RegisterAll.
            TalentBucket bucket = TalentBucket.ForSector(sectorId, "main_wheel");
            bucket.DefaultRank(3);

            List<string> previousRingIds = new List<string>();
            for (int ring = 1; ring <= counts.Length; ring++)
            {
                // Negative counts count as 0. An empty ring leaves previousRingIds empty, so the
                // ring after it gets no parents.
                int count = Math.Max(0, counts[ring - 1]);

                List<string> thisRingIds = new List<string>();
                for (int index = 0; index < count; index++)
                {
                    string suffix = index < _letters.Length ? _letters[index] : $"x{index}";
                    string id = "filler_" + suffix;
                    // Example: sector "s1", ring 2, index 1 gives "s1.r2.filler_b".
                    string fullId = $"{sectorId}.r{ring}.{id}";

                    TalentBucket.NodeBuilder node = bucket.Ring(ring).Add(
                        id,
                        "Filler " + suffix.ToUpperInvariant(),
                        $"Placeholder ({sectorId} ring {ring})");

                    // The Populate overloads default chain to true. Ring 1 never has parents.
                    if (chain && previousRingIds.Count > 0)
                    {
                        // Ring's nodes spread evenly along the previous ring's nodes - matching their order -
                        // so connections stay as direct as possible.
                        int parentIndex = (int)Math.Floor((index / (float)count) * previousRingIds.Count);
                        // index < count keeps the product below Count in exact arithmetic. This
                        // clamp keeps float rounding from ever reaching Count. Example: 4 nodes
                        // over 2 parents map 0,1 -> 0 and 2,3 -> 1. Example: 2 nodes over 3
                        // parents map 0 -> 0 and 1 -> floor(1.5) = 1.
                        parentIndex = Math.Min(parentIndex, previousRingIds.Count - 1);
                        node.From(previousRingIds[parentIndex]);
                    }

                    // The full sector.ring id is recorded, not the short id passed to Add, because
                    // children and ClearAll address nodes by full id.
                    thisRingIds.Add(fullId);
                    _registeredIds.Add(fullId);
                }

                previousRingIds = thisRingIds;
            }

            // Registered once, after all rings are built, so every From() target already exists in
            // the bucket.
            bucket.RegisterAll();

            int total = 0;
            foreach (int c in counts) total += Math.Max(0, c);
            Plugin.Log.LogDebug($"FillerTalents: populated \"{sectorId}\" with {total} filler talents.");
        }

        /// <summary>
        /// Convenience method: populates multiple sectors and given talents per ring at once.
        /// </summary>
        /// <param name="sectorCounts">Dictionary of sectorId → int[] (talents per ring per sector, array index = ring)</param>
        /// <param name="chain">Whether talents should be connected in a chain to the center.</param>
        public static void PopulateAll(Dictionary<string, int[]> sectorCounts, bool chain = true)
        {
            foreach (KeyValuePair<string, int[]> kvp in sectorCounts)
                Populate(kvp.Key, kvp.Value, chain);
        }

        /// <summary>All Filler talent IDs registered by this class.</summary>
        public static IReadOnlyList<string> RegisteredIds => _registeredIds;

        /// <summary>Removes every Filler talent this class added from the registry.</summary>
        public static void ClearAll()
        {
            // Only ids recorded by this class are unregistered. Other talents in the same sectors
            // stay.
            foreach (string id in _registeredIds)
                TalentRegistry.Unregister(id);

            int removed = _registeredIds.Count;
            _registeredIds.Clear();

            Plugin.Log.LogDebug($"FillerTalents: cleared {removed} filler talents.");
        }
    }
}
