/*
 * Holds a snapshot of each talent's display state, rebuilt by Update from definitions, owned
 * ranks, draft ranks, point availability, requirements and reveal progress. Ids it does not hold
 * read as default(NodeState).
 */
using System;
using System.Collections.Generic;
using Core;

namespace UI
{
    internal sealed class TalentTreeState
    {
        private readonly Dictionary<string, NodeState> _nodes = new Dictionary<string, NodeState>(StringComparer.Ordinal);
        private readonly ILearnReveal _reveal;

        public TalentTreeState(ILearnReveal reveal)
        {
            _reveal = reveal ?? throw new ArgumentNullException("reveal");
        }

        public NodeState this[string id] { get { NodeState s; return _nodes.TryGetValue(id, out s) ? s : default(NodeState); } }

        public bool Passed(string edgeKey) { return _reveal.Passed(edgeKey); }

        public void Update(IEnumerable<TalentDefinition> defs, TalentRuntime rt, Player player)
        {
            // The map is cleared first, so with a null runtime or null definitions every lookup
            // returns the default.
            _nodes.Clear();
            if (rt == null || defs == null) return;
            bool free = TalentViewStateProvider.HasAvailablePoints(rt);
            foreach (TalentDefinition def in defs)
            {
                // Ranks missing from either dictionary read as 0.
                int owned; rt.State.Ranks.TryGetValue(def.Id, out owned);
                int draft; rt.DraftRanks.TryGetValue(def.Id, out draft);
                _nodes[def.Id] = NodeState.Of(owned, draft, def.MaxRank,
                    free, TalentViewStateProvider.RequirementsMet(player, rt, def), _reveal.Reached(def.Id));
            }
        }
    }
}
