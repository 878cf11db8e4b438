using System;
using System.Collections.Generic;

namespace UI;

/// <summary>
/// What apply's lock is holding back. A freshly-bought node stays at its
/// unlearned look, and a line out to a bought node stays dim grey, until the
/// wave reaches each one. Lines are keyed by their edge key.
/// </summary>
internal sealed class LearnRevealState : ILearnReveal
{
    /// <summary>
    /// Ordinal sets. Reached and Passed are true for any id not held, including one never held.
    /// </summary>
    private readonly HashSet<string> _talents = new HashSet<string>(StringComparer.Ordinal);
    private readonly HashSet<string> _edges = new HashSet<string>(StringComparer.Ordinal);

    public bool Holding => _talents.Count > 0 || _edges.Count > 0;

    public bool Reached(string talentId) => !_talents.Contains(talentId);
    public bool Passed(string edgeKey) => !_edges.Contains(edgeKey);

    /// <summary>
    /// Replaces the previous hold rather than adding to it. A null list holds nothing of that kind.
    /// </summary>
    public void Hold(IEnumerable<string> talents, IEnumerable<string> edges)
    {
        _talents.Clear();
        _edges.Clear();
        if (talents != null) _talents.UnionWith(talents);
        if (edges != null) _edges.UnionWith(edges);
    }

    /// <summary>
    /// Each returns true only if the id was still held, so a caller redraws once per release.
    /// </summary>
    public bool Reach(string talentId) => _talents.Remove(talentId);
    public bool Pass(string edgeKey) => _edges.Remove(edgeKey);

    /// <summary>Lifts the lock for good. Returns whether anything was held.</summary>
    public bool Clear()
    {
        bool held = Holding;
        _talents.Clear();
        _edges.Clear();
        return held;
    }
}
