using System.Collections.Generic;

namespace Core;

/// <summary>
/// Boolean connection helpers for Valheim skills and talents.
/// <para>
/// Leaf checks are <see cref="ConnectionKind.SkillLevel"/> and
/// <see cref="ConnectionKind.TalentRank"/> values, combined with <c>All</c> and <c>Any</c>.
/// </para>
/// </summary>
public static class Req
{
    /// <summary>Talent rank leaf. <paramref name="rank"/> is the minimum rank required.</summary>
    public static ConnectionAtom Talent(string talentId, int rank = 1)
        => new ConnectionAtom { Kind = ConnectionKind.TalentRank, TalentId = talentId ?? "", Rank = rank };

    /// <summary>Skill leaf. <paramref name="skillTypeName"/> is the skill type's name
    /// (e.g. <c>"Blocking"</c>).</summary>
    public static ConnectionAtom Skill(string skillTypeName, float level)
        => new ConnectionAtom { Kind = ConnectionKind.SkillLevel, SkillType = skillTypeName ?? "", SkillLevel = level };

    /// <summary>
    /// Stores the enum's name, so it matches the string overload.
    /// </summary>
    public static ConnectionAtom Skill(Skills.SkillType skillType, float level)
        => Skill(skillType.ToString(), level);

    /// <summary>AND all supplied expressions. Null entries are skipped; empty input
    /// yields <c>null</c>; a single expression is returned as it is.</summary>
    public static ConnectionExpr All(params ConnectionExpr[] exprs) => All((IEnumerable<ConnectionExpr>)exprs);

    /// <summary>OR all supplied expressions. Null entries are skipped; empty input
    /// yields <c>null</c>; a single expression is returned as it is.</summary>
    public static ConnectionExpr Any(params ConnectionExpr[] exprs) => Any((IEnumerable<ConnectionExpr>)exprs);

    public static ConnectionExpr All(IEnumerable<ConnectionExpr> exprs)
    {
        var flat = new List<ConnectionExpr>();
        if (exprs != null)
        {
            foreach (var e in exprs)
            {
                // Null expressions are skipped, so optional requirements can be passed without
                // checks.
                if (e == null) continue;
                // Flatten nested ANDs.
                if (e is ConnectionAll a) flat.AddRange(a.Children);
                else flat.Add(e);
            }
        }
        // An empty or all-null input gives null, meaning no requirement.
        if (flat.Count == 0) return null;
        if (flat.Count == 1) return flat[0];
        return new ConnectionAll(flat);
    }

    public static ConnectionExpr Any(IEnumerable<ConnectionExpr> exprs)
    {
        var flat = new List<ConnectionExpr>();
        if (exprs != null)
        {
            foreach (var e in exprs)
            {
                if (e == null) continue;
                // Same as All: nested ORs are merged into one level.
                if (e is ConnectionAny a) flat.AddRange(a.Children);
                else flat.Add(e);
            }
        }
        if (flat.Count == 0) return null;
        if (flat.Count == 1) return flat[0];
        return new ConnectionAny(flat);
    }
}
