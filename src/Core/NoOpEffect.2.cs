/*
 * A talent effect that changes nothing and lists no rank lines, shared through one static
 * instance.
 */
using System;

namespace Core;

public sealed class NoOpEffect : ITalentEffect
{
    public static readonly NoOpEffect Instance = new NoOpEffect();

    public void Apply(TalentCache cache, int rank) { }

    public string[] GetRankLines(int maxRank) => Array.Empty<string>();

    public override string ToString() => "[Filler — no effect]";
}
