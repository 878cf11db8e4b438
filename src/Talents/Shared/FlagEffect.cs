using Core;

namespace Talents.Shared;

// A rank that turns a cache flag on.
//
// minRank is where the flag comes on.
public sealed class FlagEffect(string key, int minRank = 1) : ITalentEffect
{
    public void Apply(TalentCache cache, int rank)
    {
        // Below minRank the flag is left as it is, not cleared.
        if (rank >= minRank) cache.SetFlag(key);
    }

    /// <summary>
    /// Adds no rank lines.
    /// </summary>
    public string[] GetRankLines(int maxRank) => [];
}
