/*
 * Keeps sector definitions in a static dictionary keyed by ID. Register creates a definition on
 * first use with the next order number and returns a builder struct that edits that shared
 * definition in place. Exists, Get and GetAccent accept null or empty IDs and treat them as
 * unknown. Clear empties the set and restarts the order counter at zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core;

/// <summary>
/// One sector of a talent tree, with its display name, order and accent color.
/// </summary>
public sealed class SectorDefinition
{
    public string Id { get; }
    public int Order { get; internal set; }
    public string DisplayName { get; internal set; } = "";
    public Color Accent { get; internal set; } = new Color(0.9f, 0.9f, 0.9f, 1f);

    internal SectorDefinition(string id, int order)
    {
        Id = id;
        DisplayName = id;
        Order = order;
    }
}

/// <summary>
/// The set of registered sectors. <see cref="Register"/> creates a sector on first use
/// and returns a builder to configure it.
/// </summary>
public static class SectorRegistry
{
    private static readonly Dictionary<string, SectorDefinition> _sectors =
        new Dictionary<string, SectorDefinition>();
    /// <summary>
    /// Counts sectors created since the last Clear; the first new sector gets 0 and the next gets
    /// 1, unless a builder's Order call replaces the number.
    /// </summary>
    private static int _nextOrder;

    public static SectorBuilder Register(string sectorId)
    {
        // A repeated ID returns a builder over the existing definition, so its order stays and
        // later builder calls overwrite earlier settings; a null ID reaches the dictionary
        // directly and throws.
        if (!_sectors.TryGetValue(sectorId, out SectorDefinition def))
        {
            def = new SectorDefinition(sectorId, _nextOrder++);
            _sectors[sectorId] = def;
        }
        return new SectorBuilder(def);
    }

    public static bool Exists(string sectorId) =>
        !string.IsNullOrEmpty(sectorId) && _sectors.ContainsKey(sectorId);

    public static SectorDefinition Get(string sectorId) =>
        !string.IsNullOrEmpty(sectorId) && _sectors.TryGetValue(sectorId, out SectorDefinition def)
            ? def
            : null;

    /// <summary>
    /// Unknown, null or empty IDs fall back to DefaultAccent as it is set when the call is made.
    /// </summary>
    public static Color GetAccent(string sectorId) =>
        Get(sectorId) is { } def ? def.Accent : DefaultAccent;

    /// <summary>Every registered sector ID, sorted by each sector's order.</summary>
    public static string[] GetOrderedIds()
    {
        if (_sectors.Count == 0) return System.Array.Empty<string>();
        // Order values set through the builder can tie, and OrderBy is stable, so tied sectors
        // keep the order in which the dictionary enumerates them.
        return _sectors.Values.OrderBy(d => d.Order).Select(d => d.Id).ToArray();
    }

    public static IEnumerable<SectorDefinition> All => _sectors.Values;

    public static int Count => _sectors.Count;

    public static void Clear()
    {
        _sectors.Clear();
        _nextOrder = 0;
    }

    public static Color DefaultAccent { get; set; } = new Color(0.9f, 0.9f, 0.9f, 1f);

    /// <summary>
    /// The builder holds only a reference, so every copy edits the same definition and chained
    /// calls on the returned copies still take effect.
    /// </summary>
    public struct SectorBuilder
    {
        private readonly SectorDefinition _def;
        internal SectorBuilder(SectorDefinition def) => _def = def;

        public SectorBuilder Name(string displayName)
        {
            // A null display name resets to the ID, so DisplayName is never left null.
            _def.DisplayName = displayName ?? _def.Id;
            return this;
        }

        public SectorBuilder Color(Color accent)
        {
            _def.Accent = accent;
            return this;
        }

        public SectorBuilder Order(int order)
        {
            _def.Order = order;
            return this;
        }
    }
}
