/*
 * A read-only value type describing one tree node: its id, its order within a sector, its ring and
 * angle measured relative to that sector, its stat modifier ids, and two flags. It does no work
 * beyond holding these values.
 */
using System;
using System.Collections.Generic;

namespace UI
{
    /// <summary>Read-side view of a tree node: flags and sector‑relative ring / angle.</summary>
    public readonly struct IndexedNode
    {
        public readonly string Id;
        public readonly int SectorOrder;
        public readonly float Ring;
        public readonly float Angle;
        /// <summary>Stat modifier ids (empty when none).</summary>
        public readonly IReadOnlyList<string> StatIds;
        public readonly bool Locked;
        public readonly bool AffectsOthers;

        public IndexedNode(
            string id,
            int sectorOrder,
            float ring,
            float angle,
            IReadOnlyList<string> statIds,
            bool locked,
            bool affectsOthers)
        {
            Id = id;
            SectorOrder = sectorOrder;
            Ring = ring;
            Angle = angle;
            // A null list is stored as a shared empty array, so readers can iterate StatIds
            // without a null check.
            StatIds = statIds ?? Array.Empty<string>();
            Locked = locked;
            AffectsOthers = affectsOthers;
        }
    }
}
