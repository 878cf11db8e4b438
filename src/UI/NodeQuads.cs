/*
 * Helpers the shield and bezel graphics call while building their meshes: Add appends one
 * atlas-textured quad to a VertexHelper, Scaled resizes a rect about its centre before a quad is
 * drawn, and Grey and Shade build the colours that dim each layer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI;

/// <summary>
/// Helpers behind the shield's mesh: emitting a textured quad, scaling a
/// rect about its centre, and building the grey shade colours.
/// </summary>
internal static class NodeQuads
{
    internal static void Add(VertexHelper vh, Rect r, NodeShieldAtlas.Tile tile, Color c)
    {
        var uv = NodeShieldAtlas.Uv(tile);
        Color32 colour = c;
        // Indices start at the helper's current count, so the quad appends after any layers
        // already added; its corners run bottom-left, top-left, top-right, bottom-right.
        int vertexStart = vh.currentVertCount;
        vh.AddVert(new Vector3(r.xMin, r.yMin), colour, new Vector2(uv.xMin, uv.yMin));
        vh.AddVert(new Vector3(r.xMin, r.yMax), colour, new Vector2(uv.xMin, uv.yMax));
        vh.AddVert(new Vector3(r.xMax, r.yMax), colour, new Vector2(uv.xMax, uv.yMax));
        vh.AddVert(new Vector3(r.xMax, r.yMin), colour, new Vector2(uv.xMax, uv.yMin));
        vh.AddTriangle(vertexStart, vertexStart + 1, vertexStart + 2);
        vh.AddTriangle(vertexStart + 2, vertexStart + 3, vertexStart);
    }

    internal static Rect Scaled(Rect r, float k)
    {
        // For example, k = 0.5 on a 100×100 rect at (0,0) gives a 50×50 rect at (25,25), with the
        // same centre.
        Vector2 size = r.size * k;
        return new Rect(r.center - size * 0.5f, size);
    }

    internal static Color Grey(float v) => new Color(v, v, v, 1f);

    internal static Color Shade(Color c, float v) =>
        new Color(c.r * v, c.g * v, c.b * v, c.a);
}
