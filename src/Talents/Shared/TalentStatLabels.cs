using System;
using System.Collections.Generic;
using Core;

namespace Talents.Shared;

/// <summary>
/// The bridge from <see cref="StatCatalog"/> to the one display contract. Label comes from
/// <see cref="StatRow.LabelKey"/> (blank -> the descriptor stat's canonical name), Value =
/// <see cref="StatFormat.Number"/> + base &amp; suffix per <see cref="StatRow"/>.
/// </summary>
public static class TalentStatLabels
{
    /// <summary>Key text resolver; defaults to returning the key unchanged.</summary>
    public static Func<string, string> Translate = key => key;

    /// <summary>
    /// Ordinal comparer: cache keys are case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, string[]> _extraArgs =
        new Dictionary<string, string[]>(StringComparer.Ordinal);

    /// <summary>
    /// Extra placeholder args a cacheKey row's base/suffix pattern receives (label args
    /// stay inside the label directive, <see cref="StatRow"/>); unset -> none.
    /// </summary>
    public static void SetExtraArgs(string cacheKey, params string[] args) => _extraArgs[cacheKey] = args;

    /// Display label for a row (resolved key, or the canonical stat name when no key).
    public static string Label(StatRow row) =>
        string.IsNullOrEmpty(row.LabelKey)
            ? StatName(row.StatId)
            : StatFormat.ApplyName(Translate(row.LabelKey), StatName(row.StatId));

    /// <summary>The canonical stat's translated name (the {name} directive's value).</summary>
    public static string StatName(string statId) => Translate(StatCatalog.Stat(statId).NameKey);

    /// Display value at a tier = number + unit + state + context.
    public static string Value(StatRow row, float value, string cacheKey = null)
    {
        string[] extra = null;
        // An unknown or null cacheKey leaves extra null, which becomes an empty argument array
        // below.
        if (cacheKey != null) _extraArgs.TryGetValue(cacheKey, out extra);
        return StatFormat.Compose(
            StatFormat.Number(row.Form, value, row.Scale),
            Pattern(row.BaseKey), Pattern(row.SuffixKey), Pattern(row.UnitKey),
            extra ?? Array.Empty<string>());
    }

    /// Display label keyed by cache key (first bound row) — for custom cards.
    public static string Label(string cacheKey)
    {
        var rows = StatCatalog.RowsFor(cacheKey);
        // With no bound row, the raw cacheKey is shown as the label.
        return rows.Count > 0 ? Label(rows[0]) : cacheKey;
    }

    /// Display value for a cacheKey row at this tier (plain number when unbound).
    public static string Value(string cacheKey, float value)
    {
        var rows = StatCatalog.RowsFor(cacheKey);
        return rows.Count > 0 ? Value(rows[0], value, cacheKey) : StatFormat.Plain(value);
    }

    /// All bound rows' progression for a card: value at each rank → readable text.
    public static StatProgressionRow[] Rows(string cacheKey, int maxRank, Func<int, float> valueAtRank)
    {
        var bound = StatCatalog.RowsFor(cacheKey);
        // With no bound rows, the card still gets one row: the cacheKey as label and plain numbers
        // per rank.
        if (bound.Count == 0)
            return new[] { new StatProgressionRow
            {
                Label = cacheKey,
                Values = Values(maxRank, r => StatFormat.Plain(valueAtRank(r))),
            } };
        var rows = new StatProgressionRow[bound.Count];
        for (int i = 0; i < bound.Count; i++)
        {
            // The loop-local copy gives each lambda its own row. Capturing bound[i] would read the
            // shared loop variable when the lambda runs.
            var row = bound[i];
            rows[i] = new StatProgressionRow
            {
                Label = Label(row),
                Values = Values(maxRank, r => Value(row, valueAtRank(r), cacheKey)),
            };
        }
        return rows;
    }

    private static string[] Values(int maxRank, Func<int, string> at)
    {
        // Rank r goes in slot r-1, so maxRank 3 fills slots 0..2 with ranks 1..3. maxRank 0 yields
        // an empty array, and a negative value throws.
        string[] values = new string[maxRank];
        for (int rank = 1; rank <= maxRank; rank++) values[rank - 1] = at(rank);
        return values;
    }

    /// <summary>
    /// A blank key gives a null pattern, so Translate is never called with an empty key.
    /// </summary>
    private static string Pattern(string key) => string.IsNullOrEmpty(key) ? null : Translate(key);
}
