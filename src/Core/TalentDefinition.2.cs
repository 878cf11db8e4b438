using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Static data for one talent node. Read by the draft, budget and rebuild services; the
    /// registry keys it by Id.
    /// </summary>
    public sealed class TalentDefinition
    {
        public string Id { get; set; } = string.Empty;

        public string WheelId { get; set; } = "main_wheel";

        public string SectorId { get; set; } = string.Empty;

        public int Ring { get; set; } = 1;

        public SlotAnchor Anchor { get; set; } = SlotAnchor.Spine;

        public int Steps { get; set; } = 0;

        /// <summary>Priced point cost per rank.</summary>
        public NodeTier Tier { get; set; } = NodeTier.Keystone;

        public string NameKey { get; set; } = string.Empty;

        public string DescKey { get; set; } = string.Empty;

        public int MaxRank { get; set; } = 1;

        /// <summary>
        /// Null means no connection requirement. The tree is walked through EnumerateAtoms.
        /// </summary>
        public ConnectionExpr ConnectionRoot { get; set; } = null;

        public ITalentEffect[] Effects { get; set; } = Array.Empty<ITalentEffect>();

        /// <summary>
        /// Joins, with ", ", each effect's text for one rank, where rank is 1-based. Effects with
        /// no line at that rank are skipped, so rank 0 or a rank above the line count gives an
        /// empty string.
        /// </summary>
        public string GetEffectLineForRank(int rank)
        {
            if (Effects == null || Effects.Length == 0) return string.Empty;

            var lines = new List<string>(Effects.Length);
            foreach (var e in Effects)
            {
                // Each effect is asked for MaxRank lines, so perRank is indexed by rank minus one.
                var perRank = e.GetRankLines(MaxRank);
                int idx = rank - 1;
                if (idx >= 0 && idx < perRank.Length && !string.IsNullOrEmpty(perRank[idx]))
                    lines.Add(perRank[idx]);
            }
            return string.Join(", ", lines);
        }

        /// <summary>
        /// One row per stat progression, in authored effect order.
        ///
        /// Effects that opt in with IStatProgressionProvider supply their own row.
        /// Effects that do not opt in are derived from GetRankLines("Label: value").
        /// Iterate the result; never hardcode a row count, since effects and
        /// therefore rows vary per talent.
        /// </summary>
        public StatProgressionRow[] GetStatProgressionRows()
        {
            if (Effects == null || Effects.Length == 0) return Array.Empty<StatProgressionRow>();

            var rows = new List<StatProgressionRow>(Effects.Length);
            foreach (var e in Effects)
            {
                if (e is IStatProgressionProvider row)
                {
                    var r = row.GetProgressionRow(MaxRank);
                    // A provider row with no values is dropped rather than shown as an empty
                    // column.
                    if (r.HasValue && r.Value.Values != null && r.Value.Values.Length > 0) rows.Add(r.Value);
                    continue;
                }

                var perRank = e.GetRankLines(MaxRank);
                if (perRank == null || perRank.Length == 0) continue;

                bool any = false;
                foreach (var l in perRank) if (!string.IsNullOrEmpty(l)) { any = true; break; }
                // An effect whose lines are all empty adds no row.
                if (!any) continue;

                // Each line is the stat's own effect text, "Label: value". Split it here so
                // the UI can lay the values out in columns; the label is taken from the
                // first line and the value from every line, in order.
                string label = null;
                var values = new string[perRank.Length];
                for (int i = 0; i < perRank.Length; i++)
                {
                    string l = perRank[i] ?? string.Empty;
                    int colon = l.IndexOf(':');
                    // colon > 0 requires a non-empty label, so a line starting with ':' is kept
                    // whole. For example "Armor: +5" gives label "Armor" and value "+5".
                    if (colon > 0)
                    {
                        if (label == null) label = l.Substring(0, colon).Trim();
                        values[i] = l.Substring(colon + 1).Trim();
                    }
                    else
                    {
                        if (label == null) label = l;
                        values[i] = l;
                    }
                }

                rows.Add(new StatProgressionRow
                {
                    Label = label ?? string.Empty,
                    Values = values
                });
            }
            return rows.ToArray();
        }
    }
}
