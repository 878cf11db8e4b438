using Core;

namespace Talents.Shared
{
    /// <summary>
    /// Buffs the Minor subtotal of its sector: each active amplifier adds 100% of
    /// that subtotal. Writes nothing to the cache itself.
    /// </summary>
    public sealed class SectorAmplifierEffect : ITalentEffect, ISectorAmplifierEffect, IStatProgressionProvider
    {
        public string CacheKey { get; }

        public SectorAmplifierEffect(string cacheKey)
        {
            CacheKey = cacheKey;
        }

        public void Apply(TalentCache cache, int rank)
        {
            // Amplifier has no local effect.
        }

        public float GetBonus(float sectorMinorSubtotal, int activeCount)
        {
            // No active amplifiers, or a zero subtotal, adds nothing.
            if (activeCount <= 0 || sectorMinorSubtotal == 0f)
                return 0f;
            // Each active amplifier adds the whole subtotal. For example a subtotal of 0.1 with 2
            // active amplifiers gives a bonus of 0.2.
            return sectorMinorSubtotal * activeCount;
        }

        /// <summary>
        /// No rows are listed, because the bonus depends on the sector subtotal and not on rank.
        /// </summary>
        public string[] GetRankLines(int maxRank) => System.Array.Empty<string>();

        public StatProgressionRow[] GetProgressionRows(int maxRank) => System.Array.Empty<StatProgressionRow>();

        public override string ToString() => $"[SectorAmplifier {CacheKey} +100% per Mid]";
    }
}
