namespace Core;

/// <summary>
/// Effect that does nothing — used as a filler for talents whose only
/// purpose is to keep the grid geometry consistent. Applies no cache
/// mutation. Renders as an ordinary node.
/// </summary>
public sealed class NoOpEffect : ITalentEffect
{
    /// <summary>
    /// Stateless, so one shared instance serves every filler talent.
    /// </summary>
    public static readonly NoOpEffect Instance = new();

    public void Apply(TalentCache cache, int rank) { }

    /// <summary>
    /// Empty for every maxRank, so no rank lines are shown.
    /// </summary>
    public string[] GetRankLines(int maxRank) => [];

    public override string ToString() => "[Filler — no effect]";
}
