/*
 * Pure value rules for the talent screen. NodeState folds committed and staged ranks into a node's
 * look, and EdgeLookRules derives an edge's look and fading from the two end states plus route,
 * preview and search flags. Key gives one order-independent id per pair of nodes.
 */
namespace UI
{
    /// <summary>The read of one node: learned ranks, ranks including staged ones, and availability.</summary>
    internal readonly struct NodeState
    {
        public readonly int Learned;
        public readonly int Effective;
        public readonly bool Available;

        NodeState(int learned, int effective, bool available) { Learned = learned; Effective = effective; Available = available; }

        public bool IsLearned => Learned > 0;
        public bool IsPlanned => Effective > Learned;
        public bool IsTaken => Effective > 0;
        public NodeLook Look => IsPlanned ? NodeLook.Planned : (IsLearned ? NodeLook.Learned : (Available ? NodeLook.Available : NodeLook.Locked));

        /// <summary>
        /// Example: committed 2, staged 1, max 3 gives effective 3, so the node is not available,
        /// and it reads as Planned because 3 &gt; 2. When the node is not reached, Learned reads 0
        /// while Effective still counts the committed ranks.
        /// </summary>
        public static NodeState Of(int committed, int staged, int maxRank, bool hasPoints, bool requirementsMet, bool reached)
        {
            int effective = committed + staged;
            return new NodeState(reached ? committed : 0, effective, hasPoints && effective < maxRank && requirementsMet);
        }
    }

    /// <summary>Edge read rules. A node card has more states than an edge, so this is not shared.</summary>
    internal static class EdgeLookRules
    {
        /// <summary>
        /// Checked in order: route, preview, the lost case, then learned, planned and available.
        /// Progress needs both ends learned and passed set to true.
        /// </summary>
        public static EdgeLook For(NodeState from, NodeState to, bool onRoute, bool inPreview, bool passed, bool previewing = false)
        {
            bool progress = from.IsLearned && to.IsLearned && passed;
            if (onRoute) return progress ? EdgeLook.Route : EdgeLook.RouteDash;
            if (inPreview) return progress ? EdgeLook.BuildPreview : EdgeLook.BuildPreviewDash;
            if (previewing && progress) return EdgeLook.Lost;
            if (progress) return EdgeLook.Learned;
            if (from.IsTaken && to.IsTaken) return EdgeLook.Planned;
            if (from.IsTaken || to.IsTaken) return EdgeLook.Available;
            return EdgeLook.Locked;
        }
        public static bool Faded(bool searching, bool previewing, bool onRoute, bool inPreview, bool lost = false) => !onRoute && !lost && !inPreview && (searching || previewing);
        /// <summary>
        /// Ordinal comparison makes the key symmetric: both (b, a) and (a, b) give a|b.
        /// </summary>
        public static string Key(string a, string b) => string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
    }
}
