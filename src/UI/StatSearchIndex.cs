using System;
using System.Collections.Generic;

namespace UI
{
    // Maps each stat id to the nodes that grant it — "what gives me STRENGTH?".
    public sealed class StatSearchIndex
    {
        private readonly Dictionary<string, List<string>> _nodesByStat = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, int> _order = new Dictionary<string, int>();
        private List<string> _nearbyPlayers = new List<string>();
        private readonly List<(string id, string name)> _names = new List<(string, string)>();

        private static readonly IReadOnlyList<string> None = Array.Empty<string>();

        // Indexes the unlocked nodes in tree order (sector, ring, angle, id). Only stats in
        // `searchableStats` get a display name and can be found by MatchStats.
        public void Rebuild(IEnumerable<IndexedNode> nodes, Func<string, string> statName, ISet<string> searchableStats)
        {
            _nodesByStat.Clear();
            _order.Clear();
            // A new list rather than Clear(), so a list handed out by NodesForNearbyPlayers before
            // this rebuild keeps its old contents.
            _nearbyPlayers = new List<string>();
            _names.Clear();

            var ordered = new List<IndexedNode>();
            foreach (IndexedNode node in nodes)
                if (!node.Locked) ordered.Add(node);
            ordered.Sort((a, b) =>
            {
                int o = a.SectorOrder.CompareTo(b.SectorOrder);
                if (o == 0) o = a.Ring.CompareTo(b.Ring);
                if (o == 0) o = a.Angle.CompareTo(b.Angle);
                // The ordinal id comparison breaks ties, so nodes at the same sector, ring and
                // angle still get a fixed order.
                return o != 0 ? o : string.CompareOrdinal(a.Id, b.Id);
            });

            foreach (IndexedNode node in ordered)
            {
                // The position in tree order, which NodesForAll sorts by.
                _order[node.Id] = _order.Count;
                if (node.AffectsOthers) _nearbyPlayers.Add(node.Id);
                foreach (string stat in node.StatIds)
                {
                    if (!_nodesByStat.TryGetValue(stat, out List<string> byStat))
                        _nodesByStat[stat] = byStat = new List<string>();
                    // Nodes are visited one at a time, so a repeat of the last entry means this
                    // node lists the stat twice; each list stays duplicate-free and in tree order.
                    if (byStat.Count == 0 || byStat[byStat.Count - 1] != node.Id) byStat.Add(node.Id);
                }
            }

            foreach (string stat in _nodesByStat.Keys)
                if (searchableStats.Contains(stat)) _names.Add((stat, statName(stat) ?? stat));
            _names.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
        }

        public IReadOnlyList<string> NodesFor(string statId)
        {
            return statId != null && _nodesByStat.TryGetValue(statId, out List<string> nodes) ? nodes : None;
        }

        public IReadOnlyList<string> NodesForNearbyPlayers() => _nearbyPlayers;

        // Searchable stats whose name contains the query, ordered by where the match sits, then
        // alphabetically: at the start of the name, then at the start of a word, then anywhere —
        // "force" gives FORCE, FORCEFUL, REINFORCED.
        public IReadOnlyList<string> MatchStats(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return None;
            string text = query.Trim();

            var match = new List<(string stat, int rank)>();
            foreach ((string stat, string name) in _names)
            {
                int rank = MatchRank(name, text);
                if (rank >= 0) match.Add((stat, rank));
            }
            var order = new Dictionary<string, int>();
            // List.Sort is not stable, so ties on rank fall back to each stat's place in the
            // alphabetical _names list.
            for (int i = 0; i < match.Count; i++) order[match[i].stat] = i;
            match.Sort((a, b) => a.rank != b.rank ? a.rank.CompareTo(b.rank) : order[a.stat].CompareTo(order[b.stat]));

            var results = new List<string>(match.Count);
            foreach ((string stat, _) in match) results.Add(stat);
            return results;
        }

        // 0 starts the name, 1 sits at the start of a word, 2 is mid-word, -1 is no match.
        public static int MatchRank(string name, string text)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(text)) return -1;
            int at = name.IndexOf(text, StringComparison.OrdinalIgnoreCase);
            if (at < 0) return -1;
            if (at == 0) return 0;
            // Each later occurrence is tried until one follows a non-alphanumeric character. For
            // "force": "Max Force" matches at 4 after a space and ranks 1; "REINFORCED" matches at
            // 4 after 'N', finds nothing further and ranks 2.
            for (; at > 0; at = at + 1 < name.Length ? name.IndexOf(text, at + 1, StringComparison.OrdinalIgnoreCase) : -1)
                if (!char.IsLetterOrDigit(name[at - 1])) return 1;
            return 2;
        }

        public IReadOnlyList<string> AllStats()
        {
            var results = new List<string>(_names.Count);
            foreach ((string stat, _) in _names) results.Add(stat);
            return results;
        }

        // The nodes of `statIds`, without duplicates and in tree order. `alsoNodes` are added
        // regardless of stat, as long as they are indexed.
        public IReadOnlyList<string> NodesForAll(IEnumerable<string> statIds, IEnumerable<string> alsoNodes = null)
        {
            var seen = new HashSet<string>();
            var nodes = new List<string>();
            foreach (string stat in statIds)
                foreach (string id in NodesFor(stat))
                    if (seen.Add(id)) nodes.Add(id);
            if (alsoNodes != null)
                foreach (string id in alsoNodes)
                    if (id != null && _order.ContainsKey(id) && seen.Add(id)) nodes.Add(id);
            // Ids from several stats and from alsoNodes arrive interleaved. Every id here is in
            // _order, because NodesFor only returns indexed nodes and alsoNodes are filtered.
            nodes.Sort((a, b) => _order[a].CompareTo(_order[b]));
            return nodes;
        }
    }
}
