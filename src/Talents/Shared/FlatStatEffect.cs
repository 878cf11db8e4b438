using Core;

namespace Talents.Shared;

// A stat that gains a fixed amount per rank instead of scaling against something.
//
// The value written to the cache is baseValue + amountPerRank * rank.
public sealed class FlatStatEffect(string cacheKey, float amountPerRank, float baseValue = 0f)
    : ITalentEffect, IStatProgressionProvider
{
    /// <summary>
    /// Rank 0 still writes baseValue. Example: base 5 and 2 per rank give 11 at rank 3.
    /// </summary>
    public void Apply(TalentCache cache, int rank) => cache.AddFloat(cacheKey, baseValue + amountPerRank * rank, 0f);

    /// <summary>
    /// Must stay the same formula as Apply, so the shown rows match what is written.
    /// </summary>
    private float ValueAt(int rank) => baseValue + amountPerRank * rank;

    public string[] GetRankLines(int maxRank) => StatRowLines.Join(GetProgressionRows(maxRank), maxRank);

    public StatProgressionRow[] GetProgressionRows(int maxRank) =>
        TalentStatLabels.Rows(cacheKey, maxRank, ValueAt);

    /// <summary>
    /// The cache key the effect writes its value to.
    /// </summary>
    public string CacheKey => cacheKey;

    /// <summary>
    /// Signs are always shown, for example "+5 base + 2/rank".
    /// </summary>
    public override string ToString() => $"[FlatStat {cacheKey} {baseValue:+0.##;-0.##} base + {amountPerRank:+0.##;-0.##}/rank]";
}
