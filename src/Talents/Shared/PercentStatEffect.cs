/*
 * A talent effect that adds a linear per-rank value to one cache key and describes the same values
 * for display. Apply and ValueAt share the formula base + percentPerRank × rank, so the rows from
 * GetProgressionRows match what Apply adds.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using Core;
using UnityEngine;

namespace Talents.Shared
{
    // Adds `base + percentPerRank * rank` to one cache key.
    public sealed class PercentStatEffect : ITalentEffect, IStatProgressionProvider
    {
        private readonly string _key;
        private readonly float _pctPerRank;
        private readonly float _base;

        public PercentStatEffect(string cacheKey, float percentPerRank, float baseValue = 0f)
        {
            _key = cacheKey;
            _pctPerRank = percentPerRank;
            _base = baseValue;
        }

        /// <summary>
        /// Adds rather than sets, so several effects on one key stack; 0.0075 per rank at rank 4
        /// adds 0.03.
        /// </summary>
        public void Apply(TalentCache cache, int rank)
        {
            cache.AddFloat(_key, _base + _pctPerRank * rank, 0f);
        }

        private float ValueAt(int rank) => _base + _pctPerRank * rank;

        public string[] GetRankLines(int maxRank) =>
            StatRowLines.Join(GetProgressionRows(maxRank), maxRank);

        public StatProgressionRow[] GetProgressionRows(int maxRank) =>
            TalentStatLabels.Rows(_key, maxRank, ValueAt);

        public string CacheKey => _key;

        /// <summary>
        /// A base of 0.05 with 0.02 per rank prints "+5% base + +2%/rank".
        /// </summary>
        public override string ToString() =>
            string.Format("[PercentStat {0} {1:+0.#;-0.#}% base + {2:+0.#;-0.#}%/rank]",
                _key, _base * 100f, _pctPerRank * 100f);
    }
}
