using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>Static definition of a single talent tree node.</summary>
    public sealed class TalentDefinition
    {
        /// <summary>
        /// Registry key for this node; IconKey falls back to it when no override is set.
        /// </summary>
        public string  Id           { get; set; } = string.Empty;
        /// <summary>Wheel the node belongs to. Default <c>main_wheel</c>.</summary>
        public string  WheelId      { get; set; } = "main_wheel";
        public string  SectorId     { get; set; } = string.Empty;
        public int     Ring         { get; set; } = 1;
        public SlotAnchor Anchor    { get; set; } = SlotAnchor.Spine;
        public int     Steps        { get; set; } = 0;
        public string  GroupId      { get; set; } = string.Empty;
        public NodeTier Tier        { get; set; } = NodeTier.Keystone;
        public string  NameKey      { get; set; } = string.Empty;
        public string  DescKey      { get; set; } = string.Empty;
        public int     MaxRank      { get; set; } = 1;

        /// <summary>
        /// Polar position on a round wheel: band centre as a multiple of the node pitch, and
        /// angle as a fraction of the lane pitch.
        /// </summary>
        public float PosRing   { get; set; }
        public float PosOffset { get; set; }

        /// <summary>
        /// Decorative hub for a cluster. The hub marks the cluster's centre and every branch
        /// radiates from it.
        /// </summary>
        public bool GroupHub { get; set; }
        public ConnectionExpr ConnectionRoot { get; set; } = null;
        public ITalentEffect[] Effects { get; set; } = Array.Empty<ITalentEffect>();

        /// <summary>
        /// Atlas key holding this node's face. Defaults to <see cref="Id"/>; an override exists
        /// for a face other than the node's own crop.
        /// </summary>
        private string _iconKey;
        /// <summary>
        /// Assigning null restores the default, so the getter never returns null while Id is set.
        /// </summary>
        public string IconKey { get => _iconKey ?? Id; set => _iconKey = value; }

        /// <summary>
        /// True when every effect is a <see cref="NoOpEffect"/>: ranking it adds nothing.
        /// </summary>
        public bool IsPlaceholder => Effects != null && Effects.Length > 0
            && Array.TrueForAll(Effects, e => e is NoOpEffect);

        /// <summary>
        /// GetEffectLineForRank produces a human-readable display line for this talent at the
        /// specified rank, joining the non-empty lines of every effect at that rank.
        /// </summary>
        public string GetEffectLineForRank(int rank)
        {
            if (Effects == null || Effects.Length == 0) return string.Empty;
            
            // Collect all non-empty rank lines at this rank level
            var lines = new System.Collections.Generic.List<string>(Effects.Length);
            foreach (var effect in Effects)
            {
                // Lines are always requested for MaxRank and one entry is picked per rank.
                var rankLines = effect.GetRankLines(MaxRank);
                // Ranks are 1-based: rank 1 reads index 0, and with MaxRank 3, rank 2 reads index
                // 1. A rank of 0, or past the array, adds nothing.
                int idx = rank - 1;
                if (idx >= 0 && idx < rankLines.Length && !string.IsNullOrEmpty(rankLines[idx]))
                    lines.Add(rankLines[idx]);
            }
            // Empty string when no effect has a line at this rank.
            return string.Join(", ", lines);
        }

        /// <summary>
        /// Builds the per-stat progression that the talent detail panel renders. Effects that
        /// implement <see cref="IStatProgressionProvider"/> are queried directly; the rest are
        /// derived from <see cref="ITalentEffect.GetRankLines"/> by splitting each
        /// <c>"label: value"</c> line on its first colon. Effects without any non-empty line
        /// are skipped.
        /// </summary>
        public StatProgressionRow[] GetStatProgressionRows()
        {
            if (Effects == null || Effects.Length == 0) return Array.Empty<StatProgressionRow>();
            var rows = new System.Collections.Generic.List<StatProgressionRow>(Effects.Length);
            foreach (var effect in Effects)
            {
                if (effect is IStatProgressionProvider provider)
                {
                    // Provider rows with null or empty Values are dropped rather than rendered as
                    // blank rows.
                    foreach (var row in provider.GetProgressionRows(MaxRank))
                        if (row.Values != null && row.Values.Length > 0) rows.Add(row);
                    continue;
                }
                var lines = effect.GetRankLines(MaxRank);
                if (lines == null || lines.Length == 0) continue;
                bool any = false;
                // An effect whose lines are all null or empty gets no row at all.
                foreach (var l in lines) if (!string.IsNullOrEmpty(l)) { any = true; break; }
                if (!any) continue;
                string label = null;
                var values = new string[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    string l = lines[i] ?? string.Empty;
                    // Only the first line sets the label; later lines contribute only their value.
                    // For "Armor: +5" the label is "Armor" and the value is "+5".
                    int idx = l.IndexOf(':');
                    // idx > 0 keeps a line that starts with a colon whole instead of giving it an
                    // empty label.
                    if (idx > 0)
                    {
                        if (label == null) label = l.Substring(0, idx).Trim();
                        values[i] = l.Substring(idx + 1).Trim();
                    }
                    else
                    {
                        // A line without a colon serves as both label and value.
                        if (label == null) label = l;
                        values[i] = l;
                    }
                }
                // Values keeps one slot per rank line, in rank order, so column i is rank i + 1.
                rows.Add(new StatProgressionRow { Label = label ?? string.Empty, Values = values });
            }
            return rows.ToArray();
        }
    }

    /// <summary>
    /// Base yields no atoms; only ConnectionAtom produces them, and the composites flatten their
    /// children.
    /// </summary>
    public abstract class ConnectionExpr
    {
        public virtual IEnumerable<ConnectionAtom> EnumerateAtoms() { yield break; }
    }

    public sealed class ConnectionAtom : ConnectionExpr
    {
        public ConnectionKind Kind { get; set; } = ConnectionKind.TalentRank;

        public string TalentId { get; set; } = string.Empty;
        public int    Rank     { get; set; } = 1;

        public string SkillType  { get; set; } = string.Empty;
        public float  SkillLevel { get; set; } = 0f;

        public override IEnumerable<ConnectionAtom> EnumerateAtoms()
        {
            yield return this;
        }
    }

    public sealed class ConnectionAll : ConnectionExpr
    {
        public readonly List<ConnectionExpr> Children = new List<ConnectionExpr>();
        public ConnectionAll() { }
        public ConnectionAll(IEnumerable<ConnectionExpr> children)
        {
            // A null sequence leaves the node with no children.
            if (children != null) Children.AddRange(children);
        }

        /// <summary>
        /// Depth-first, in child order. The flattening drops the all/any meaning; callers see a
        /// plain atom list.
        /// </summary>
        public override IEnumerable<ConnectionAtom> EnumerateAtoms()
        {
            for (int i = 0; i < Children.Count; i++)
                foreach (var a in Children[i].EnumerateAtoms()) yield return a;
        }
    }

    public sealed class ConnectionAny : ConnectionExpr
    {
        public readonly List<ConnectionExpr> Children = new List<ConnectionExpr>();
        public ConnectionAny() { }
        public ConnectionAny(IEnumerable<ConnectionExpr> children)
        {
            if (children != null) Children.AddRange(children);
        }

        /// <summary>
        /// Flattens exactly like ConnectionAll; only the node type records "any".
        /// </summary>
        public override IEnumerable<ConnectionAtom> EnumerateAtoms()
        {
            for (int i = 0; i < Children.Count; i++)
                foreach (var a in Children[i].EnumerateAtoms()) yield return a;
        }
    }
}
