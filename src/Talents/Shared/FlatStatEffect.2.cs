/*
 * Adds base plus per-rank amount to a float in the talent cache. The tooltip lines and progression
 * row are built from that same formula, so they match what Apply writes.
 */
using Core;

namespace Talents.Shared
{
    public sealed class FlatStatEffect : ITalentEffect, IStatProgressionProvider
    {
        private readonly string _key;
        private readonly float _perRank;
        private readonly float _base;

        public FlatStatEffect(string cacheKey, float amountPerRank, float baseValue = 0f)
        {
            _key = cacheKey;
            _perRank = amountPerRank;
            _base = baseValue;
        }

        /// <summary>
        /// Example: a base of 12 and -2 per rank gives 12 - 6 = 6 at rank 3.
        /// </summary>
        public void Apply(TalentCache cache, int rank)
            => cache.AddFloat(_key, _base + _perRank * rank);

        public string[] GetRankLines(int maxRank)
        {
            // Index r - 1 holds the value at rank r. Rank 0 is not listed, and a maxRank of 0
            // gives an empty array.
            var lines = new string[maxRank];
            for (int r = 1; r <= maxRank; r++)
                lines[r - 1] = TalentStatLabels.Format(_key, _base + _perRank * r);
            return lines;
        }

        public StatProgressionRow? GetProgressionRow(int maxRank)
        {
            var values = new string[maxRank];
            // Same formula as the lines above, but this path uses FormatValue plus a separate
            // label instead of one formatted line per rank.
            for (int r = 1; r <= maxRank; r++)
                values[r - 1] = TalentStatLabels.FormatValue(_key, _base + _perRank * r);
            return new StatProgressionRow { Label = TalentStatLabels.GetLabel(_key), Values = values };
        }

        public override string ToString() =>
            $"[FlatStat {_key} {_base:+0.##;-0.##} base + {_perRank:+0.##;-0.##}/rank]";
    }
}
