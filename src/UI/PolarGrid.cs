using UnityEngine;

namespace UI
{
    /// <summary>
    /// Settings of a polar grid of sectors and rings.
    /// </summary>
    public sealed class PolarGridConfig
    {
        /// <summary>Radius added before the ring spacing.</summary>
        public float InnerRadius;

        /// <summary>Angle, in degrees, where sector 0 begins.</summary>
        public float StartAngleDeg;

        /// <summary>Number of sectors around the circle.</summary>
        public int Sectors = 6;

        /// <summary>Distance between consecutive rings.</summary>
        public float RingSpacing = 1200f;
    }

    /// <summary>
    /// Pure maths of the polar grid: slots, angles and positions. Each ring holds two slots per sector for every ring
    /// step; angles are rotated by -90° so that 0 points up.
    /// </summary>
    public static class PolarGrid
    {
        public const float FullCircleDeg = 360f;

        /// <summary>
        /// Sectors and rings below 1 count as 1: 6 sectors on ring 2 give 24 slots.
        /// </summary>
        public static int Slots(PolarGridConfig cfg, int ring)
            => 2 * Mathf.Max(1, cfg.Sectors) * Mathf.Max(1, ring);

        public static int SlotsPerSector(int ring) => 2 * Mathf.Max(1, ring);

        /// <summary>
        /// With 2 × ring slots per sector, multiples 0, 1 and 2 give the sector's start, middle and
        /// end: ring 3, multiple 1 gives slot 3 of 6.
        /// </summary>
        public static int AnchorJ(int anchorMultiple, int ring) => anchorMultiple * Mathf.Max(1, ring);

        public static int SlotIndex(int sectorIndex, int ring, int j) => sectorIndex * SlotsPerSector(ring) + j;

        /// <summary>Wraps a slot index into the range of the ring.</summary>
        public static int NormalizeSlot(PolarGridConfig cfg, int ring, int slotIndex)
        {
            int slots = Slots(cfg, ring);
            // The second modulo brings negatives back into range: -1 with 24 slots gives 23.
            return (slotIndex % slots + slots) % slots;
        }

        /// <summary>
        /// Ring 0 sits on ring 1's radius, InnerRadius + RingSpacing.
        /// </summary>
        public static float Radius(PolarGridConfig cfg, int ring)
            => cfg.InnerRadius + Mathf.Max(1, ring) * cfg.RingSpacing;

        /// <summary>
        /// With start 0 and 24 slots, slot 6 gives 6 × 15 - 90 = 0°.
        /// </summary>
        public static float AngleDeg(PolarGridConfig cfg, int ring, int slotIndex)
            => cfg.StartAngleDeg + slotIndex * FullCircleDeg / Slots(cfg, Mathf.Max(1, ring)) - 90f;

        public static float SlotAngleDeg(PolarGridConfig cfg, int sectorIndex, int ring, int j)
            => AngleDeg(cfg, ring, SlotIndex(sectorIndex, ring, j));

        public static float SectorSpanDeg(PolarGridConfig cfg) => FullCircleDeg / Mathf.Max(1, cfg.Sectors);

        /// <summary>
        /// With 6 sectors and start 0, sector 0's middle is 0 + 30 - 90 = -60°.
        /// </summary>
        public static float SectorMidDeg(PolarGridConfig cfg, int sectorIndex)
            => cfg.StartAngleDeg + sectorIndex * SectorSpanDeg(cfg) + SectorSpanDeg(cfg) * 0.5f - 90f;

        /// <summary>Arc length between neighbouring slots on a ring.</summary>
        public static float ArcSpacing(PolarGridConfig cfg, int ring)
            => 2f * Mathf.PI * Radius(cfg, ring) / Slots(cfg, ring);

        /// <summary>
        /// Degrees counterclockwise from +x; 0° gives (radius, 0).
        /// </summary>
        public static Vector2 ToPosition(float angleDeg, float radius)
        {
            float rad = angleDeg * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius);
        }
    }
}
