/*
 * Keeps a registry of talent sectors keyed by id. Register creates a SectorDefinition on first use
 * with an increasing order number, or reuses the existing one, and returns a SectorBuilder whose
 * fluent calls edit that shared definition in place. Lookups treat null or empty ids as absent,
 * and GetOrderedIds sorts by Order, which the builder's Order call can override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core;

/// <summary>
/// A named sector/cluster of talents with a display name, accent colour,
/// order and lock state.
/// </summary>
public sealed class SectorDefinition
{
    public string Id { get; }
    public string DisplayName { get; internal set; } = "";
    /// <summary>
    /// Default accent is an opaque light grey until Color is called.
    /// </summary>
    public Color Accent { get; internal set; } = new(0.9f, 0.9f, 0.9f, 1f);
    public int Order { get; internal set; }
    public bool Locked { get; internal set; }

    internal SectorDefinition(string id, int order)
    {
        Id = id;
        DisplayName = id;
        Order = order;
    }
}

public static class SectorRegistry
{
    private static readonly Dictionary<string, SectorDefinition> _sectors = new();
    private static int _nextOrder;

    public static SectorBuilder Register(string sectorId)
    {
        // Registering an id twice keeps its original order and earlier settings; the second
        // builder edits the same object.
        if (!_sectors.TryGetValue(sectorId, out var def))
        {
            def = new SectorDefinition(sectorId, _nextOrder++);
            _sectors[sectorId] = def;
        }
        return new SectorBuilder(def);
    }

    public static bool Exists(string sectorId)
        => !string.IsNullOrEmpty(sectorId) && _sectors.ContainsKey(sectorId);

    public static SectorDefinition Get(string sectorId)
        => !string.IsNullOrEmpty(sectorId) && _sectors.TryGetValue(sectorId, out var def) ? def : null;

    public static bool IsLocked(string sectorId)
    {
        var def = Get(sectorId);
        return def != null && def.Locked;
    }

    public static string[] GetOrderedIds()
        => _sectors.Count == 0
            ? Array.Empty<string>()
            : _sectors.Values.OrderBy(d => d.Order).Select(d => d.Id).ToArray();

    public static IEnumerable<SectorDefinition> All => _sectors.Values;
    public static int Count => _sectors.Count;

    public static void Clear()
    {
        _sectors.Clear();
        // Resetting the counter makes the next registered sector get order 0 again.
        _nextOrder = 0;
    }

    /// <summary>
    /// Although a struct, each copy holds the same SectorDefinition reference, so changes made
    /// through any copy are kept.
    /// </summary>
    public struct SectorBuilder
    {
        private readonly SectorDefinition _def;
        internal SectorBuilder(SectorDefinition def) => _def = def;

        public SectorBuilder Name(string displayName)
        {
            // Passing null falls back to the sector id.
            _def.DisplayName = displayName ?? _def.Id;
            return this;
        }

        public SectorBuilder Color(Color accent)
        {
            _def.Accent = accent;
            return this;
        }

        /// <summary>
        /// There is no matching unlock call; this only ever sets the flag to true.
        /// </summary>
        public SectorBuilder Locked()
        {
            _def.Locked = true;
            return this;
        }

        public SectorBuilder Order(int order)
        {
            _def.Order = order;
            return this;
        }
    }
}
