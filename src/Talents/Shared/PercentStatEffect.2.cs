using Core;

namespace Talents.Shared
{
    /// <summary>
    /// Talent effect that writes a single float into the runtime cache under a
    /// fixed key, growing linearly with rank.
    ///
    /// Values are shown as percentages: the raw value is multiplied by 100 and
    /// printed with a sign and a "%" suffix; the label comes from
    /// <see cref="TalentStatLabels"/>.
    /// </summary>
    public sealed class PercentStatEffect : ITalentEffect, IStatProgressionProvider
    {
        private readonly string _key;
        private readonly float _pctPerRank;
        private readonly float _base;

        /// <param name="cacheKey">TalentCache key the effect writes to.</param>
        /// <param name="percentPerRank">Linear growth per rank (e.g. 0.02 = +2%/rank).</param>
        /// <param name="baseValue">Constant floor added on top of rank growth.</param>
        public PercentStatEffect(string cacheKey, float percentPerRank, float baseValue = 0f)
        {
            _key = cacheKey;
            _pctPerRank = percentPerRank;
            _base = baseValue;
        }

        public void Apply(TalentCache cache, int rank)
        {
            // AddFloat accumulates, so several effects on the same key stack. For example base
            // 0.05 plus 0.02 per rank at rank 3 adds 0.11.
            cache.AddFloat(_key, _base + _pctPerRank * rank);
        }

        public string[] GetRankLines(int maxRank)
        {
            // Ranks run from 1 to maxRank with no rank 0 row, so maxRank 0 gives an empty array. A
            // negative maxRank throws.
            var lines = new string[maxRank];
            for (int i = 1; i <= maxRank; i++)
                lines[i - 1] = TalentStatLabels.GetLabel(_key) + ": " + FormatValue(i);
            return lines;
        }

        public StatProgressionRow? GetProgressionRow(int maxRank)
        {
            var values = new string[maxRank];
            for (int i = 1; i <= maxRank; i++)
                values[i - 1] = FormatValue(i);
            return new StatProgressionRow { Label = TalentStatLabels.GetLabel(_key), Values = values };
        }

        private string FormatValue(int rank)
        {
            // For example base 0 and 0.025 per rank at rank 3 gives 7.5, shown as "+7.5%". One
            // decimal place rounds 0.123 to "+12.3%".
            float pct = (_base + _pctPerRank * rank) * 100f;
            // Negative values already carry their own minus sign, so only a plus is added here.
            string sign = pct >= 0f ? "+" : "";
            return $"{sign}{pct:0.#}%";
        }

        public override string ToString() =>
            $"[PercentStat {_key} {_base * 100f:+0.#;-0.#}% base + {_pctPerRank * 100f:+0.#;-0.#}%/rank]";
    }
}
