using System.Collections.Generic;
using Core;
using Jotunn;
using UnityEngine;

namespace UI;

/// <summary>
/// Pure polar geometry for the talent tree: converts (sector, ring, slot) into a <c>Vector2</c>
/// position and an angle. Positions come from real polar / cartesian math against the tree
/// config. Every placement is a slot on this grid.
/// </summary>
public sealed class PolarGridConfig
{
    /// <summary>Inner radius of the polar grid; rings are placed outward from here.</summary>
    public float InnerRadius;

    /// <summary>Radial distance between two consecutive rings. Mirrors <c>RadialLayoutParams.RingSpacing</c>.</summary>
    public float RingSpacing = 1200;

    /// <summary>Number of top-level sectors around the wheel. Sector angular width is exactly <c>360 / Sectors</c>.</summary>
    public int Sectors = 6;

    /// <summary>
    /// Angle (degrees) where the first sector starts. Application is additive: <c>StartAngleDeg + i * 360 / Sectors</c>.
    /// </summary>
    public float StartAngleDeg;
}

/// <summary>
/// Polar grid: rings of slot positions on a regular circular grid.
///
/// A ring holds <c>2 * Sectors * ring</c> slots, so every sector keeps an equal, whole number
/// of slots on every ring.
/// </summary>
public static class PolarGrid
{
    /// <summary>Full Cartesian angle in degrees; multiplied by ring slot fractions and converted to radians for sin/cos.</summary>
    public const float FullCircleDeg = 360f;

    /// <summary>
    /// Total number of slots on <paramref name="ring"/>: <c>2 * Sectors * ring</c>. Double the
    /// sector count times the ring index, so every sector keeps an equal, whole number of slots.
    /// </summary>
    public static int Slots(PolarGridConfig cfg, int ring) => 2 * Mathf.Max(1, cfg.Sectors) * Mathf.Max(1, ring);

    /// <summary>
    /// Slots that fall inside one sector on <paramref name="ring"/>:
    /// <c>Slots(cfg, ring) / Sectors</c>, an even number.
    /// </summary>
    public static int SlotsPerSector(int ring) => 2 * Mathf.Max(1, ring);

    /// <summary>
    /// Slot offset for an anchor as a multiple of whole slots, scaled by the ring index.
    /// </summary>
    public static int AnchorJ(int anchorMultiple, int ring) => anchorMultiple * Mathf.Max(1, ring);

    /// <summary>
    /// Base polar slot for a sector and a slot within that sector.
    /// </summary>
    public static int SlotIndex(int sectorIndex, int ring, int j) => sectorIndex * SlotsPerSector(ring) + j;

    /// <summary>Normalize an arbitrary integer slot index onto <c>[0, Slots(cfg, ring))</c>.</summary>
    public static int NormalizeSlot(PolarGridConfig cfg, int ring, int slotIndex)
    {
        // Slots is at least 2 * 1 * 1 = 2, so the modulo below never divides by zero, even with
        // Sectors or ring at zero.
        int slots = Slots(cfg, ring);
        // Adding slots after the first modulo folds negative indices forward, since C# % keeps the
        // dividend's sign: with 24 slots, -1 gives -1, then 23.
        return ((slotIndex % slots) + slots) % slots;
    }

    /// <summary>Radial distance of a ring from the tree origin.</summary>
    public static float Radius(PolarGridConfig cfg, int ring)
        => cfg.InnerRadius + Mathf.Max(1, ring) * cfg.RingSpacing;

    /// <summary>Angle for a slot index. Slot indices <c>0..Slots-1</c> divide the full circle evenly, offset by <c>StartAngleDeg</c> and shifted by -90 degrees.</summary>
    public static float AngleDeg(PolarGridConfig cfg, int ring, int slotIndex)
        => cfg.StartAngleDeg + slotIndex * FullCircleDeg / Slots(cfg, Mathf.Max(1, ring)) - 90f;

    /// <summary>Convenience: angle for a (sector, ring, slot) triple.</summary>
    public static float SlotAngleDeg(PolarGridConfig cfg, int sectorIndex, int ring, int j)
        => AngleDeg(cfg, ring, SlotIndex(sectorIndex, ring, j));

    /// <summary>Angular width of a sector in degrees. Equal by construction: <c>360 / Sectors</c>.</summary>
    public static float SectorSpanDeg(PolarGridConfig cfg) => FullCircleDeg / Mathf.Max(1, cfg.Sectors);

    /// <summary>Angular center of a sector.</summary>
    public static float SectorMidDeg(PolarGridConfig cfg, int sectorIndex)
        => cfg.StartAngleDeg + sectorIndex * SectorSpanDeg(cfg) + SectorSpanDeg(cfg) * 0.5f - 90f;

    /// <summary>
    /// Arc length between two adjacent slots on a ring (slot pitch).
    /// </summary>
    public static float ArcSpacing(PolarGridConfig cfg, int ring)
        => (Mathf.PI * 2f) * Radius(cfg, ring) / Slots(cfg, ring);

    /// <summary>Polar to cartesian: cos drives X, sin drives Y.</summary>
    public static Vector2 ToPosition(float angleDeg, float radius)
    {
        float a = angleDeg * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius);
    }
}

/// <summary>
/// Layout parameters for <see cref="RadialLayout"/>: ring geometry, node sizes per tier and the
/// sector rotation offset.
/// </summary>
public sealed class RadialLayoutParams
{
    /// <summary>
    /// Radial distance from a talent tree's origin to the grid's inner radius; rings are placed
    /// outward from here.
    /// </summary>
    public float InnerRadius;

    /// <summary>
    /// Radial distance increment per ring away from <see cref="InnerRadius"/>. Increasing it
    /// spreads the rings apart.
    /// </summary>
    public float RingSpacing;

    /// <summary>Node diameter in content-space units for regular nodes.</summary>
    public float NodeSize;

    /// <summary>Node diameter in content-space units for "minor" nodes.</summary>
    public float MinorNodeSize;

    /// <summary>Node diameter in content-space units for "mid" nodes — between <see cref="MinorNodeSize"/> and <see cref="NodeSize"/>.</summary>
    public float MidNodeSize;

    /// <summary>Gap padding parameter. It does not resize nodes or stretch rings.</summary>
    public float NodePadding;

    /// <summary>
    /// Additive rotation offset applied to every sector's start angle, in degrees, preserving
    /// arc boundaries and all relative geometry.
    /// </summary>
    public float SectorStartOffsetDeg;

    /// <summary>
    /// Snapshot the layout-relevant fields out of a TalentUiLayout, reusing its shared
    /// InnerRadius / RingSpacing / Node* values verbatim.
    /// </summary>
    internal static RadialLayoutParams FromLayout(TalentUiLayout layout) => new RadialLayoutParams
    {
        InnerRadius = layout.InnerRadius,
        RingSpacing = layout.RingSpacing,
        NodeSize = layout.NodeSize,
        MinorNodeSize = layout.MinorNodeSize,
        MidNodeSize = layout.MidNodeSize,
        NodePadding = layout.NodePadding,
        SectorStartOffsetDeg = layout.SectorStartOffsetDeg,
    };
}

/// <summary>
/// Pure talent-tree layout engine. Places authored nodes on the polar grid
/// (<see cref="PolarGrid"/>): radial distance from the ring index, angle from the slot,
/// nodes populating the lanes assigned by their sector.
/// </summary>
public static class RadialLayout
{
    /// <summary>Outputs of a layout computation: node positions keyed by id, sector mid angles keyed by sector id, and the tree's maximum radial extent.</summary>
    public sealed class LayoutResult
    {
        public readonly Dictionary<string, Vector2> Positions = new Dictionary<string, Vector2>();
        public readonly Dictionary<string, float> SectorMidAngles = new Dictionary<string, float>();
        public float MaxRadius;
    }

    /// <summary>One node's polar slot, footprint, and identity, collected while placing rings.
    /// Slot comes straight from the authored sector/ring/anchor/steps fields — never from the
    /// node's world angle.</summary>
    private struct PlacedNode
    {
        public int Slot;
        public float Size;
        public string Id;
    }

    /// <summary>
    /// Group talent definitions by (SectorId, Ring). Each returned key is the distinct
    /// (sector, ring) cell, and each bucket is the list of nodes in that cell.
    /// </summary>
    public static Dictionary<SectorRingKey, List<TalentDefinition>> GroupBySectorRing(
        IEnumerable<TalentDefinition> defs)
    {
        var map = new Dictionary<SectorRingKey, List<TalentDefinition>>();
        foreach (var d in defs)
        {
            var key = new SectorRingKey { SectorId = d.SectorId, Ring = d.Ring };
            if (!map.TryGetValue(key, out var list))
            {
                list = new List<TalentDefinition>();
                map[key] = list;
            }
            list.Add(d);
        }
        return map;
    }

    /// <summary>Node diameter for one authored node, by its tier.</summary>
    internal static float NodeSizeOf(TalentDefinition def, RadialLayoutParams p)
    {
        switch (def.Tier)
        {
            case NodeTier.Minor: return p.MinorNodeSize;
            case NodeTier.Mid:   return p.MidNodeSize;
            default:             return p.NodeSize;
        }
    }

    /// <summary>
    /// Place every node on its polar slot. Nothing is resized to make the field spread out.
    ///
    /// While placing, every ring is checked for colliding nodes, and the offender is reported
    /// by name:
    ///   1. Two nodes on an identical slot render on top of each other.
    ///   2. Two nodes on neighbouring slots whose sizes leave the two circles overlapping, at
    ///      the ring radius this layout actually draws them at.
    /// </summary>
    public static LayoutResult ComputePositionsNoOverlap(
        IEnumerable<TalentDefinition> defs,
        string[] sectorOrder,
        RadialLayoutParams p)
    {
        var result = new LayoutResult();
        // Null input or an empty sector order yields an empty result with MaxRadius 0 and no
        // logging.
        if (defs == null || p == null) return result;
        var order = sectorOrder ?? System.Array.Empty<string>();
        if (order.Length == 0) return result;

        // Sector count comes from the caller's order, not the default of 6, so lane width follows
        // however many sectors are passed.
        var cfg = new PolarGridConfig
        {
            Sectors = order.Length,
            InnerRadius = p.InnerRadius,
            RingSpacing = p.RingSpacing,
            StartAngleDeg = p.SectorStartOffsetDeg,
        };

        // Lane index matches the caller's sector order.
        var laneIndex = new Dictionary<string, int>(order.Length);
        for (int i = 0; i < order.Length; i++)
        {
            laneIndex[order[i]] = i;
            // Mid angles are filled for every listed sector, including ones with no nodes.
            result.SectorMidAngles[order[i]] = PolarGrid.SectorMidDeg(cfg, i);
        }

        var byCell = GroupBySectorRing(defs);

        // Every occupied slot per ring, to be checked once the whole tree is placed.
        var placedByRing = new Dictionary<int, List<PlacedNode>>();

        foreach (var kv in byCell)
        {
            int cellLane;
            // Cells whose sector is missing from the caller's order are skipped entirely: no
            // position, no collision check.
            if (!laneIndex.TryGetValue(kv.Key.SectorId, out cellLane)) continue;
            int ring = kv.Key.Ring;
            float radius = PolarGrid.Radius(cfg, ring);

            if (!placedByRing.TryGetValue(ring, out var placed))
            {
                placed = new List<PlacedNode>();
                placedByRing[ring] = placed;
            }

            foreach (var def in kv.Value)
            {
                int slot = SlotIndexFor(cfg, cellLane, ring, def);
                float angle = PolarGrid.AngleDeg(cfg, ring, slot);
                float size = NodeSizeOf(def, p);

                // Find returns default(PlacedNode) when nothing matches, whose Id is null, so a
                // null Id means the slot is still free.
                PlacedNode shared = placed.Find(n => n.Slot == slot);
                // A duplicate is logged and kept out of the placed list, yet its position is still
                // written below, so both nodes draw at one point.
                if (shared.Id != null)
                    Jotunn.Logger.LogError($"Ring {ring}: '{def.Id}' and '{shared.Id}' resolve to the same " +
                                           $"slot {slot} and would render on top of each other.");
                else
                    placed.Add(new PlacedNode { Slot = slot, Size = size, Id = def.Id });

                // Positions is keyed by id, so a repeated id overwrites the earlier node's
                // position without any report.
                result.Positions[def.Id] = PolarGrid.ToPosition(angle, radius);
                // Half the node diameter is added so the extent covers the outermost node's edge
                // and not just its centre.
                result.MaxRadius = Mathf.Max(result.MaxRadius, radius + size * 0.5f);
            }
        }

        // Overlap runs only after every cell is placed, because neighbours on one ring can come
        // from different sectors.
        WarnOnOverlap(cfg, placedByRing);
        return result;
    }

    /// <summary>
    /// The slot a node occupies: the anchor lane scaled by the ring, offset by the authored
    /// <c>Steps</c>. Steps that leave their own sector are logged.
    /// </summary>
    private static int SlotIndexFor(PolarGridConfig cfg, int sectorIndex, int ring, TalentDefinition def)
    {
        // Ring 0 and negative rings are treated as ring 1 here, matching the clamp inside Slots,
        // Radius and AnchorJ.
        int r = Mathf.Max(1, ring);
        // Example on ring 2 with anchor multiple 1 and Steps -1: j = 1 * 2 - 1 = 1, out of 4 slots
        // in the sector.
        int j = PolarGrid.AnchorJ((int)def.Anchor, r) + def.Steps;

        // Past a slot beyond the sector in either direction would cross into the neighbouring sector.
        if (j < -1 || j > PolarGrid.SlotsPerSector(r) + 1)
            Jotunn.Logger.LogError($"'{def.Id}' on ring {ring}: {def.Anchor} {def.Steps:+#;-#;0} lands on " +
                                   $"slot {j} of {PolarGrid.SlotsPerSector(r)}, outside its own sector. " +
                                   $"Steps are half a node wide — a full lane is two.");

        // Normalizing lets a slight overrun past either sector edge wrap onto a valid ring slot
        // instead of an index outside the ring.
        return PolarGrid.NormalizeSlot(cfg, r, PolarGrid.SlotIndex(sectorIndex, r, j));
    }

    /// <summary>
    /// A node pair is colliding when two footprints would overlap. On one ring all slots keep
    /// the radius they were placed at, so the drawn distance between two nodes is the chord
    /// <c>2 * Radius * sin(steps * PI / Slots)</c>; they overlap when that distance is under
    /// <c>(size_a + size_b) / 2</c>.
    /// </summary>
    private static void WarnOnOverlap(PolarGridConfig cfg, Dictionary<int, List<PlacedNode>> byRing)
    {
        foreach (var kv in byRing)
        {
            var nodes = kv.Value;
            if (nodes.Count < 2) continue;
            // Sorting by slot makes each pair below true neighbours around the ring, so only
            // adjacent pairs need the distance test.
            nodes.Sort((a, b) => a.Slot.CompareTo(b.Slot));

            int slots = PolarGrid.Slots(cfg, kv.Key);
            for (int i = 0; i < nodes.Count; i++)
            {
                var a = nodes[i];
                // The last node pairs with the first, checking the gap that wraps through slot 0.
                var b = nodes[(i + 1) % nodes.Count];
                // For the wrap pair the ring size is added: with 24 slots, nodes at 22 and 1 are 1
                // + 24 - 22 = 3 steps apart.
                int steps = i + 1 < nodes.Count ? b.Slot - a.Slot : b.Slot + slots - a.Slot;
                // Steps of zero or less only come from the wrap check with a single distinct slot
                // left, so that pair is skipped.
                if (steps <= 0) continue;

                float need = (a.Size + b.Size) * 0.5f;
                float drawn = ChordBetween(cfg, kv.Key, steps);
                if (drawn >= need) continue;

                Jotunn.Logger.LogError($"Ring {kv.Key}: '{a.Id}' and '{b.Id}' are {drawn:F0} apart but " +
                                       $"need {need:F0} for their sizes ({a.Size:F0} and {b.Size:F0}) — " +
                                       $"they overlap. Move one a full lane away, or give the pair a smaller tier.");
            }
        }
    }

    private static float ChordBetween(PolarGridConfig cfg, int ring, int steps)
    {
        // Half the angle between the two slots, in radians: 3 steps of 24 slots gives PI * 3 / 24,
        // about 0.39.
        float half = Mathf.PI * steps / PolarGrid.Slots(cfg, ring);
        // Chord is 2R sin(half); with radius 2000 and half 0.39 this is about 1530 units centre to
        // centre.
        return 2f * PolarGrid.Radius(cfg, ring) * Mathf.Sin(half);
    }
}
