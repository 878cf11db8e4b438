/*
 * A talent effect that sets a named flag in the talent cache once the rank reaches a minimum,
 * which defaults to 1. It contributes no rank description lines.
 */
using Core;

namespace Talents.Shared
{
    public sealed class FlagEffect : ITalentEffect
    {
        private readonly string _key;
        private readonly int _minRank;

        public FlagEffect(string key, int minRank = 1)
        {
            _key = key;
            _minRank = minRank;
        }

        public void Apply(TalentCache cache, int rank)
        {
            if (rank >= _minRank) cache.SetFlag(_key);
        }

        public string[] GetRankLines(int maxRank) => System.Array.Empty<string>();
    }
}
