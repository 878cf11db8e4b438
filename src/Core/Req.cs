/*
 * Builds requirement expressions: Talent and Skill make single ConnectionAtom leaves, and All and
 * Any combine expressions into AND/OR nodes, dropping nulls and flattening one level of nested
 * same-kind nodes so callers can compose requirements freely.
 */
using System.Collections.Generic;

namespace Core;

public static class Req
{
    public static ConnectionAtom Talent(string talentId, int rank = 1)
    {
        // A null id becomes an empty string, so the atom never holds null; rank defaults to 1.
        return new ConnectionAtom
        {
            Kind = ConnectionKind.TalentRank,
            TalentId = talentId ?? "",
            Rank = rank,
        };
    }

    public static ConnectionAtom Skill(string skillTypeName, float level)
    {
        return new ConnectionAtom
        {
            Kind = ConnectionKind.SkillLevel,
            SkillType = skillTypeName ?? "",
            SkillLevel = level,
        };
    }

    /// <summary>
    /// Stores the enum member's name, so this overload and the string overload give identical
    /// atoms.
    /// </summary>
    public static ConnectionAtom Skill(Skills.SkillType skillType, float level)
        => Skill(skillType.ToString(), level);

    // All: AND — every expression must be true. Nested Alls are flattened; a
    // single expression collapses to itself; an empty set is always true (null).
    public static ConnectionExpr All(params ConnectionExpr[] exprs) => All((IEnumerable<ConnectionExpr>)exprs);

    /// <summary>
    /// Mirror of All for OR: nested Any nodes are flattened, while a nested All stays a single
    /// child.
    /// </summary>
    public static ConnectionExpr Any(params ConnectionExpr[] exprs) => Any((IEnumerable<ConnectionExpr>)exprs);

    public static ConnectionExpr All(IEnumerable<ConnectionExpr> exprs)
    {
        var children = new List<ConnectionExpr>();
        if (exprs != null)
        {
            foreach (var expr in exprs)
            {
                if (expr == null) continue;
                // Example: All(Talent("a"), All(Talent("b"), Talent("c"))) yields one
                // ConnectionAll with three atoms, not a two-level tree.
                if (expr is ConnectionAll all) children.AddRange(all.Children);
                else children.Add(expr);
            }
        }

        if (children.Count == 0) return null;
        if (children.Count == 1) return children[0];
        return new ConnectionAll(children);
    }

    public static ConnectionExpr Any(IEnumerable<ConnectionExpr> exprs)
    {
        var children = new List<ConnectionExpr>();
        if (exprs != null)
        {
            foreach (var expr in exprs)
            {
                if (expr == null) continue;
                if (expr is ConnectionAny any) children.AddRange(any.Children);
                else children.Add(expr);
            }
        }

        if (children.Count == 0) return null;
        if (children.Count == 1) return children[0];
        return new ConnectionAny(children);
    }
}
