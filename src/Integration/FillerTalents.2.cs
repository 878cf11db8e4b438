using System;
using System.Collections.Generic;
using Core;
using Logger = Jotunn.Logger;

namespace Integration
{
    /// <summary>
    /// Small helper to populate a talent sector with placeholder ("filler") talents.
    /// Each ring gets a number of nodes named filler_a, filler_b, … with a default rank cap of 3.
    /// The ids of all registered fillers are kept so they can be removed again.
    /// </summary>
    public static class FillerTalents
    {
        private static readonly List<string> _registeredIds = new List<string>();
        private static readonly string[] _letters = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p" };

        /// <summary>
        /// Populates the given sector with <paramref name="rings"/> rings of
        /// <paramref name="nodesPerRing"/> filler nodes each.
        /// </summary>
        /// <param name="sectorId">Sector id (e.g. "combat", "body", "survival").</param>
        /// <param name="rings">Number of rings to create.</param>
        /// <param name="nodesPerRing">Number of placeholder nodes per ring.</param>
        /// <param name="chain">If true, link each node from a node of the previous ring.</param>
        public static void Populate(string sectorId, int rings, int nodesPerRing, bool chain = true)
        {
            var counts = new int[rings];
            for (int i = 0; i < rings; i++)
                counts[i] = nodesPerRing;
            Populate(sectorId, counts, chain);
        }

        /// <summary>
        /// Populates the ring structure for the given sector on the main wheel.
        /// <para>
        /// Each entry of <paramref name="counts"/> is the node count for one ring
        /// (index 0 = ring 1). With chain = true each node is linked from the node of the
        /// previous ring at the proportional position; ring-1 nodes have no such link.
        /// Unknown sectors are registered first.
        /// </para>
        /// </summary>
        /// <param name="sectorId">Sector id (e.g. "combat", "body", "survival").</param>
        /// <param name="counts">Number of nodes per ring; length determines how many rings are created.</param>
        /// <param name="chain">If true, link each node from a node of the previous ring.</param>
        public static void Populate(string sectorId, int[] counts, bool chain = true)
        {
            if (string.IsNullOrWhiteSpace(sectorId))
            {
                Logger.LogWarning("FillerTalents: sectorId must not be empty.");
                return;
            }
            if (counts == null || counts.Length == 0)
            {
                Logger.LogWarning("FillerTalents: counts array is empty.");
                return;
            }

            if (!SectorRegistry.Exists(sectorId))
            {
                Logger.LogWarning($"FillerTalents: sector \"{sectorId}\" not registered. Auto-registering.");
                SectorRegistry.Register(sectorId);
            }

            var bucket = TalentBucket.ForSector(sectorId, "main_wheel");
            bucket.DefaultRank(3);
            var previousIds = new List<string>();
            for (int ringNum = 1; ringNum <= counts.Length; ringNum++)
            {
                // Negative counts are treated as an empty ring; that ring then leaves previousIds
                // empty, so the next ring gets no links.
                int count = Math.Max(0, counts[ringNum - 1]);
                var ringIds     = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    // Only 16 letters exist; node 17 onward is named "x16", "x17" and so on, which
                    // keeps ids unique within a ring.
                    string letter = i < _letters.Length ? _letters[i] : ($"x{i}");
                    string id     = "filler_" + letter;
                    // The full id repeats the sector and ring, so the same "filler_a" in different
                    // rings or sectors never collides.
                    string fullId = $"{sectorId}.r{ringNum}.{id}";
                    var node = bucket.Ring(ringNum).Add(id, $"Filler {letter.ToUpperInvariant()}", $"Placeholder ({sectorId} ring {ringNum})");

                    if (chain && previousIds.Count > 0)
                    {
                        // Maps node i proportionally onto the previous ring, e.g. 6 nodes onto 3
                        // gives parents 0,0,1,1,2,2.
                        int dotIndex = (int)((float)i / count * previousIds.Count);
                        // Guards against float rounding pushing the index up to previousIds.Count.
                        dotIndex = Math.Min(dotIndex, previousIds.Count - 1);
                        node.From(previousIds[dotIndex]);
                    }
                    ringIds.Add(fullId);
                    // Ids are recorded before RegisterAll, and repeated Populate calls on the same
                    // sector add duplicates to this list.
                    _registeredIds.Add(fullId);
                }
                previousIds = ringIds;
            }
            // Nodes are only added to the bucket above; nothing is registered until this call.
            bucket.RegisterAll();

            int totalFillers = 0;
            // Counted the same way as the loop, so negative entries add nothing.
            foreach (var c in counts)
                totalFillers += Math.Max(0, c);
            Logger.LogDebug($"FillerTalents: populated \"{sectorId}\" with {totalFillers} filler talents.");
        }

        /// <summary>
        /// Order of population follows the dictionary's enumeration order.
        /// </summary>
        public static void PopulateAll(Dictionary<string, int[]> sectorCounts, bool chain = true)
        {
            foreach (var kv in sectorCounts)
                Populate(kv.Key, kv.Value, chain);
        }

        public static IReadOnlyList<string> RegisteredIds => _registeredIds;

        public static void ClearAll()
        {
            // Only the fillers recorded by this class are unregistered; the sectors registered on
            // the fly stay.
            foreach (var id in _registeredIds)
                TalentRegistry.Unregister(id);
            int count = _registeredIds.Count;
            _registeredIds.Clear();
            Jotunn.Logger.LogDebug($"FillerTalents: cleared {count} filler talents.");
        }
    }
}
