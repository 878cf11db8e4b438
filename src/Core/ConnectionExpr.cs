/*
 * Describes connection requirements as a tree whose leaves are ConnectionAtom values and whose
 * inner nodes are ConnectionAll or ConnectionAny groups; EnumerateAtoms flattens any tree into its
 * leaf atoms, depth first in child order.
 */
using System.Collections.Generic;

namespace Core
{
    public abstract class ConnectionExpr
    {
        /// <summary>
        /// The base case yields nothing, so an expression type that does not override this
        /// contributes no atoms.
        /// </summary>
        public virtual IEnumerable<ConnectionAtom> EnumerateAtoms() { yield break; }
    }

    public sealed class ConnectionAtom : ConnectionExpr
    {
        public ConnectionKind Kind { get; set; } = ConnectionKind.TalentRank;

        public string TalentId { get; set; } = string.Empty;

        public int Rank { get; set; } = 1;

        public string SkillType { get; set; } = string.Empty;

        public float SkillLevel { get; set; } = 0f;

        public override IEnumerable<ConnectionAtom> EnumerateAtoms() { yield return this; }
    }

    public sealed class ConnectionAll : ConnectionExpr
    {
        public readonly List<ConnectionExpr> Children = new List<ConnectionExpr>();

        public ConnectionAll() { }
        public ConnectionAll(IEnumerable<ConnectionExpr> children) { if (children != null) Children.AddRange(children); }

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
        public ConnectionAny(IEnumerable<ConnectionExpr> children) { if (children != null) Children.AddRange(children); }

        /// <summary>
        /// Recurses into each child in list order, exactly as ConnectionAll does, so the result
        /// lists atoms without saying which kind of group held them.
        /// </summary>
        public override IEnumerable<ConnectionAtom> EnumerateAtoms()
        {
            for (int i = 0; i < Children.Count; i++)
                foreach (var a in Children[i].EnumerateAtoms()) yield return a;
        }
    }
}
