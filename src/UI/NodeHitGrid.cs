using System;
using System.Collections.Generic;

namespace UI;

/// <summary>
/// Rastergitter für den Treffer auf den Knoten unter dem Zeiger.
/// </summary>
public sealed class NodeHitGrid
{
    private readonly float _cell;
    private readonly List<(float x, float y, float half)> _nodes = new();
    private readonly Dictionary<long, List<int>> _cells = new();

    public NodeHitGrid(float cell)
    {
        // The negated comparison also rejects NaN, along with zero and negative sizes.
        if (!(cell > 0f)) throw new ArgumentOutOfRangeException(nameof(cell));
        _cell = cell;
    }

    /// <summary>Anzahl der Knoten.</summary>
    public int Count => _nodes.Count;

    public void Clear()
    {
        _nodes.Clear();
        _cells.Clear();
    }

    /// <summary>Nimmt einen Knoten auf; gibt seinen Rang zurück.</summary>
    public int Add(float x, float y, float half)
    {
        int rank = _nodes.Count;
        _nodes.Add((x, y, half));
        long key = Key(CellOf(x), CellOf(y));
        if (!_cells.TryGetValue(key, out List<int> list))
            _cells[key] = list = new List<int>();
        list.Add(rank);
        return rank;
    }

    /// <summary>
    /// Der Knoten unter dem Zeiger: -1 bei keinem. Vorn gehaltene Knoten gehen vor, sonst der
    /// höhere Rang.
    /// </summary>
    public int Find(float x, float y, Func<int, float> scaleOf, Func<int, bool> heldInFront)
    {
        int col = CellOf(x);
        int row = CellOf(y);
        int best = -1;
        bool bestFront = false;
        // Only the 3x3 cells around the pointer are searched, so a node is missed unless its half
        // size times its scale fits within one cell.
        for (int i = col - 1; i <= col + 1; i++)
            for (int j = row - 1; j <= row + 1; j++)
            {
                if (!_cells.TryGetValue(Key(i, j), out List<int> list)) continue;
                foreach (int node in list)
                {
                    (float nx, float ny, float half) = _nodes[node];
                    float scale = half * scaleOf(node);
                    if (Math.Abs(x - nx) > scale || Math.Abs(y - ny) > scale) continue;
                    bool front = heldInFront(node);
                    // A front node beats any other node. Between two front nodes, or two back
                    // nodes, the higher rank (the one added later) wins.
                    if (best >= 0 && ((bestFront && !front) || (bestFront == front && node < best))) continue;
                    best = node;
                    bestFront = front;
                }
            }
        return best;
    }

    // Math.Floor ergibt double, deshalb hier explizit gerundet.
    private int CellOf(float v) => (int)Math.Floor(v / _cell);

    /// <summary>
    /// The column fills the high 32 bits. The uint cast stops a negative row from sign-extending
    /// over them.
    /// </summary>
    private static long Key(int i, int j) => ((long)i << 32) | (uint)j;
}
