/*
 * Looks up node shield tiles in one shared sprite sheet cut into an 8 by 4 grid, and draws edges
 * between nodes as arcs around the origin. The sprite comes from the icon registry and is cached
 * once found, so Texture, FadedTexture and Uv return null or an empty rect until it exists. A
 * sector index offsets the face, minor face and bezel ranges of the tile numbering. PolarEdge
 * blends radius and angle along an edge and estimates how many straight pieces the arc needs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI;

/// <summary>
/// Die Kacheln der Knoten-Schilde im gemeinsamen Bildbogen.
/// </summary>
internal static class NodeShieldAtlas
{
    private const int Columns = 8;
    private const int Rows = 4;
    private const int TilePixels = 256;
    private const int MarginPixels = 8;
    internal const float Bleed = 1.0666667f;

    private static Sprite _sprite;
    private static bool _warnedPacked;
    private static Texture2D _faded;

    /// <summary>
    /// A sector's position here is its tile offset; the seven entries fill exactly the slots from
    /// FaceFirst (5) up to MinorFaceFirst (12).
    /// </summary>
    private static readonly string[] Sectors = { "bulwark", "warrior", "berserker", "valkyrie", "hunter", "cultist", "warcaller" };
    private static readonly HashSet<string> UnknownSectors = new();

    internal enum Tile
    {
        RimIron = 0,
        RimGold = 1,
        BossGold = 2,
        BossIron = 3,
        IconShadow = 4,
        FaceFirst = 5,
        /// <summary>
        /// Tiles are numbered row by row from the top left, so Bezel(2) = 21 lies in column 5 of
        /// row 2.
        /// </summary>
        MinorFaceFirst = 12,
        BezelFirst = 19,
    }

    internal static Texture Texture => Sprite != null ? Sprite.texture : null;

    /// <summary>Entsättigte Kopie des Bogens; nur die Sektor-Kacheln werden entfärbt.</summary>
    internal static Texture FadedTexture
    {
        get
        {
            if (_faded != null) return _faded;
            Sprite sprite = Sprite;
            if (sprite == null) return null;
            Rect r = sprite.rect;
            float w = r.width / Columns;
            float h = r.height / Rows;
            _faded = SpriteBaker.DesaturatedCopy(sprite.texture, (x, y) =>
            {
                // Each pixel is tested at its centre; rows count down from the top of the sprite
                // rect because texture y grows upward.
                int col = (int)((x + 0.5f - r.x) / w);
                int row = (int)((r.y + r.height - (y + 0.5f)) / h);
                if (col < 0 || col >= Columns || row < 0 || row >= Rows) return false;
                return row * Columns + col >= (int)Tile.FaceFirst;
            }, "node_shields_faded");
            return _faded;
        }
    }

    private static Sprite Sprite
    {
        get
        {
            if (_sprite != null) return _sprite;
            _sprite = Integration.IconRegistry.Get("node_shields");
            if (_sprite != null && _sprite.packed && !_warnedPacked)
            {
                _warnedPacked = true;
                TalentTree.Plugin.Log.LogWarning("[NodeShieldAtlas] node_shields is packed into a sprite atlas; the node shields will be cut wrongly. Keep it out of every atlas (TalentTreeIcons, AssignBundles).");
            }
            return _sprite;
        }
    }

    internal static int SectorIndex(string sectorId)
    {
        int index = Array.IndexOf(Sectors, sectorId);
        if (index >= 0) return index;
        // Each unknown id is warned about once, with null recorded as an empty string, and then
        // falls back to sector 0.
        if (UnknownSectors.Add(sectorId ?? ""))
            TalentTree.Plugin.Log.LogWarning("[NodeShieldAtlas] no node shields for sector '" + sectorId + "'; add it to Sectors here and to SEKTOREN in Tools/Knotenbild/backen.py.");
        return 0;
    }

    internal static Tile Face(int sector) => Tile.FaceFirst + sector;

    internal static Tile MinorFace(int sector) => Tile.MinorFaceFirst + sector;

    internal static Tile Bezel(int sector) => Tile.BezelFirst + sector;

    internal static Rect Uv(Tile tile)
    {
        Sprite sprite = Sprite;
        if (sprite == null) return Rect.zero;
        Texture2D tex = sprite.texture;
        Rect r = sprite.rect;
        float w = r.width / Columns;
        float h = r.height / Rows;
        int col = (int)tile % Columns;
        int row = (int)tile / Columns;
        // The y origin is flipped the same way: row 0 starts at r.y + r.height - h, one tile below
        // the rect's top edge.
        return new Rect((r.x + col * w) / tex.width, (r.y + r.height - (row + 1) * h) / tex.height, w / tex.width, h / tex.height);
    }
}

/// <summary>
/// Kanten zwischen Knoten, als Bögen um die Mitte gezeichnet.
/// </summary>
public static class PolarEdge
{
    private const float CentreRadius = 1f;

    public static (float x, float y) Point(float ax, float ay, float bx, float by, float t)
    {
        double ra = Math.Sqrt(ax * ax + ay * ay);
        double rb = Math.Sqrt(bx * bx + by * by);
        // Aus der Mitte laufendes Segment: gerade zeichnen.
        if (ra < CentreRadius || rb < CentreRadius)
            return (ax + (bx - ax) * t, ay + (by - ay) * t);
        double aa = Math.Atan2(ay, ax);
        // Radius and angle both move linearly in t, which makes the edge bend around the centre
        // instead of running straight.
        double r = ra + (rb - ra) * t;
        double a = aa + Turn(aa, Math.Atan2(by, bx)) * t;
        return ((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
    }

    public static int Segments(float ax, float ay, float bx, float by, float tolerance, int max)
    {
        max = Math.Max(1, max);
        double ra = Math.Sqrt(ax * ax + ay * ay);
        double rb = Math.Sqrt(bx * bx + by * by);
        if (ra < CentreRadius || rb < CentreRadius) return 1;
        double dAngle = Math.Abs(Turn(Math.Atan2(ay, ax), Math.Atan2(by, bx)));
        // This approximates the sagitta r·θ²/8 of the arc; n pieces cut it by n², so for r = 100
        // and θ = 0.4 the sagitta is 2, and a tolerance of 0.5 gives 2 segments.
        double sagitta = Math.Max(ra, rb) * dAngle * dAngle / 8;
        int n = (int)Math.Ceiling(Math.Sqrt(sagitta / Math.Max(tolerance, 0.01f)));
        return Math.Min(Math.Max(n, 1), max);
    }

    // Den kurzen Drehweg nehmen.
    private static double Turn(double a, double b)
    {
        double d = b - a;
        // Wrapping the difference into −π..π turns from 170° to −170° by +20° instead of −340°.
        return Math.Atan2(Math.Sin(d), Math.Cos(d));
    }
}
