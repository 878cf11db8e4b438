/*
 * Identifies a ring within a sector by sector id and ring number, comparing the id as a string, so
 * it works as a dictionary or set key.
 */
using System;

namespace UI
{
    /// <summary>Identity of a ring within a sector.</summary>
    public struct SectorRingKey : IEquatable<SectorRingKey>
    {
        public string SectorId;
        public int Ring;

        public bool Equals(SectorRingKey other) => SectorId == other.SectorId && Ring == other.Ring;
        public override bool Equals(object obj) => obj is SectorRingKey other && Equals(other);
        public override int GetHashCode() => ((SectorId?.GetHashCode() ?? 0) * 397) ^ Ring;
    }
} // end namespace
