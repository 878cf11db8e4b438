/*
 * Places talent definitions on a polar grid whose sectors follow a given order, giving a position
 * for each id, an outer radius and each sector's mid angle. Definitions are grouped by sector and
 * ring. Each one is placed freely from a fractional ring and an offset, or snapped to a whole slot
 * worked out from its anchor and step count. Snapped nodes are collected per ring, so that shared
 * slots and neighbours closer than their summed half-sizes are logged as errors. These errors
 * never stop the placement.
 */
using System.Collections.Generic;
using Core;
using TalentTree;
using UnityEngine;

namespace UI
{
    /// <summary>Lookup key for one sector and a ring within it.</summary>
    public struct SectorRingKey : System.IEquatable<SectorRingKey>
    {
        /// <summary>A sector's declared id.</summary>
        public string SectorId;

        /// <summary>Ring index within that sector.</summary>
        public int Ring;

        public bool Equals(SectorRingKey other) => SectorId == other.SectorId && Ring == other.Ring;
        public override bool Equals(object obj) => obj is SectorRingKey other && Equals(other);
        /// <summary>
        /// A null SectorId hashes as 0, and the sector hash is multiplied by 397 before it is XORed
        /// with the ring.
        /// </summary>
        public override int GetHashCode() => ((SectorId?.GetHashCode() ?? 0) * 397) ^ Ring;
    }

    /// <summary>
    /// Assigns a slot to every talent and turns slots into positions over a <see cref="PolarGrid"/>. Two talents on
    /// the same slot, and neighbours too close for their sizes, are reported as errors.
    /// </summary>
    public static class RadialLayout
    {
        private const int BorderSteps = 2;

        /// <summary>Groups every definition by its (sector, ring) key.</summary>
        public static Dictionary<SectorRingKey, List<TalentDefinition>> GroupBySectorRing(IEnumerable<TalentDefinition> defs)
        {
            var result = new Dictionary<SectorRingKey, List<TalentDefinition>>();
            foreach (var d in defs)
            {
                var key = new SectorRingKey { SectorId = d.SectorId, Ring = d.Ring };
                if (!result.TryGetValue(key, out var list)) { list = new List<TalentDefinition>(); result[key] = list; }
                list.Add(d);
            }
            return result;
        }

        /// <summary>Drawn size of a node for its tier.</summary>
        internal static float NodeSizeOf(TalentDefinition def, RadialLayoutParams p)
        {
            switch (def.Tier)
            {
                case NodeTier.Minor: return p.MinorNodeSize;
                case NodeTier.Mid: return p.MidNodeSize;
                // Any tier other than Minor and Mid is drawn at the full NodeSize.
                default: return p.NodeSize;
            }
        }

        /// <summary>
        /// Full layout across every sector and ring. <paramref name="sectorOrder"/> gives the order of the sectors
        /// around the circle; definitions of sectors not in it are skipped.
        /// </summary>
        public static LayoutResult ComputePositionsNoOverlap(
            IEnumerable<TalentDefinition> defs,
            string[] sectorOrder,
            RadialLayoutParams p)
        {
            var result = new LayoutResult();
            if (defs == null || p == null) return result;

            var order = sectorOrder ?? System.Array.Empty<string>();
            // With no sector order there is no sector to place into, so the result stays empty.
            if (order.Length == 0) return result;

            var cfg = new PolarGridConfig
            {
                Sectors      = order.Length,
                InnerRadius  = p.InnerRadius,
                RingSpacing  = p.RingSpacing,
                StartAngleDeg = p.SectorStartOffsetDeg,
            };

            var sectorIndex = new Dictionary<string, int>(order.Length);
            for (int i = 0; i < order.Length; i++)
            {
                // If an id repeats in sectorOrder, its last index and mid angle overwrite the
                // earlier ones.
                sectorIndex[order[i]] = i;
                result.SectorMidAngles[order[i]] = PolarGrid.SectorMidDeg(cfg, i);
            }

            var byKey = GroupBySectorRing(defs);
            var byRing = new Dictionary<int, List<PlacedNode>>();

            foreach (var kvp in byKey)
            {
                // Definitions whose sector is not in the order get no position at all.
                if (!sectorIndex.TryGetValue(kvp.Key.SectorId, out int sectorIdx)) continue;
                int ring = kvp.Key.Ring;
                float radius = PolarGrid.Radius(cfg, ring);
                if (!byRing.TryGetValue(ring, out var placed)) { placed = new List<PlacedNode>(); byRing[ring] = placed; }

                foreach (var def in kvp.Value)
                {
                    if (def.PosRing > 0f)
                    {
                        float posRing = def.PosRing;

                        // One unit of PosOffset turns by one slot width of the fractional ring,
                        // measured from the sector's middle: with 6 sectors and PosRing 2, that is
                        // 180/(6*2) = 15°, the same as 360/24 for a ring of 24 slots. Nodes placed
                        // this way never enter the overlap check.
                        float angleDeg = PolarGrid.SectorMidDeg(cfg, sectorIdx) + def.PosOffset * 180f / (cfg.Sectors * posRing);
                        float radiusR  = cfg.InnerRadius + posRing * cfg.RingSpacing;
                        result.Positions[def.Id] = PolarGrid.ToPosition(angleDeg, radiusR);
                        result.MaxRadius = Mathf.Max(result.MaxRadius, radiusR + NodeSizeOf(def, p) * 0.5f);
                        continue;
                    }

                    int slot = SlotIndexFor(cfg, sectorIdx, ring, def);
                    float angleDegR = PolarGrid.AngleDeg(cfg, ring, slot);
                    float size = NodeSizeOf(def, p);
                    // Find returns a default PlacedNode with a null Id when no node holds the
                    // slot.
                    var existing = placed.Find(n => n.Slot == slot);
                    // A node on a taken slot is still given a position below, so both are drawn,
                    // but only the first one takes part in the overlap check.
                    if (existing.Id != null)
                        Plugin.Log.LogError(
                            $"Ring {ring}: '{def.Id}' and '{existing.Id}' resolve to the same " +
                            $"slot {slot} and would render on top of each other.");
                    else
                        placed.Add(new PlacedNode { Slot = slot, Size = size, Id = def.Id });
                    result.Positions[def.Id] = PolarGrid.ToPosition(angleDegR, radius);
                    result.MaxRadius = Mathf.Max(result.MaxRadius, radius + size * 0.5f);
                }
            }

            WarnOnOverlap(cfg, byRing);
            return result;
        }

        private static int SlotIndexFor(PolarGridConfig cfg, int sectorIndex, int ring, TalentDefinition def)
        {
            int r = Mathf.Max(1, ring);
            // The anchor value times the ring gives the base slot within the sector: on ring 3,
            // with 6 slots per sector, an anchor value of 1 and Steps of -1 give j = 3 - 1 = 2.
            int j = PolarGrid.AnchorJ((int)def.Anchor, r) + def.Steps;
            // j may go up to two steps past either edge of the sector before it is reported, and
            // it is wrapped and used in any case.
            if (j < -2 || j > PolarGrid.SlotsPerSector(r) + 2)
                Plugin.Log.LogError(
                    $"'{def.Id}' on ring {ring}: {def.Anchor} {def.Steps:+#;-#;0} lands on " +
                    $"slot {j} of {PolarGrid.SlotsPerSector(r)}, outside its own sector. " +
                    "Steps are half a node wide — a full lane is two.");
            // NormalizeSlot wraps the index into 0..Slots-1, so a negative j in sector 0 lands at
            // the far end of the ring.
            return PolarGrid.NormalizeSlot(cfg, r, PolarGrid.SlotIndex(sectorIndex, r, j));
        }

        /// <summary>Chord between two nodes on one ring, from the angle they subtend — radius times twice the sine of half of it.</summary>
        private static float ChordBetween(PolarGridConfig cfg, int ring, int steps)
        {
            // Crossing steps slots spans 2π·steps/Slots radians, so half of that is π·steps/Slots.
            // For example, with 24 slots, 1 step and radius 1200: the half angle is 7.5° and the
            // chord is 2400·sin(7.5°), about 313.
            float half = Mathf.PI * steps / PolarGrid.Slots(cfg, ring);
            return 2f * PolarGrid.Radius(cfg, ring) * Mathf.Sin(half);
        }

        private struct PlacedNode
        {
            public int Slot;
            public float Size;
            public string Id;
        }

        private static void WarnOnOverlap(PolarGridConfig cfg, Dictionary<int, List<PlacedNode>> byRing)
        {
            foreach (var byRingEntry in byRing)
            {
                var nodes = byRingEntry.Value;
                if (nodes.Count < 2) continue;
                // Sorting by slot makes each node's nearest placed neighbour the next one in the
                // list.
                nodes.Sort((a, b) => a.Slot.CompareTo(b.Slot));
                int slots = PolarGrid.Slots(cfg, byRingEntry.Key);

                for (int i = 0; i < nodes.Count; i++)
                {
                    var a = nodes[i];
                    var b = nodes[(i + 1) % nodes.Count];
                    // The last node is paired with the first across the wrap by adding a full ring
                    // of slots: with 24 slots, nodes at slots 22 and 1 are 1+24-22 = 3 steps
                    // apart.
                    int stepsApart = i + 1 < nodes.Count ? (b.Slot - a.Slot) : (b.Slot + slots - a.Slot);
                    if (stepsApart <= 0) continue;

                    // Two nodes touch when their centres are closer than half of each size added
                    // together.
                    float minGap = (a.Size + b.Size) * 0.5f;
                    float gap = ChordBetween(cfg, byRingEntry.Key, stepsApart);
                    if (gap < minGap)
                        Plugin.Log.LogError(
                            $"Ring {byRingEntry.Key}: '{a.Id}' and '{b.Id}' are {gap:F0} apart but " +
                            $"need {minGap:F0} for their sizes ({a.Size:F0} and {b.Size:F0}) — " +
                            $"they overlap. Move one a full lane away, or give the pair a smaller tier.");
                }
            }
        }

        /// <summary>Computed positions per talent Id, plus a bounding radius and per-sector mid angle.</summary>
        public sealed class LayoutResult
        {
            /// <summary>Center-relative position per talent Id.</summary>
            public readonly Dictionary<string, Vector2> Positions = new Dictionary<string, Vector2>();

            /// <summary>Largest distance from the tree's center to any node's edge.</summary>
            public float MaxRadius;

            /// <summary>Mid angle per sector id.</summary>
            public readonly Dictionary<string, float> SectorMidAngles = new Dictionary<string, float>();
        }
    }
}
