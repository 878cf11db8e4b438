/*
 * Fills the edge mesh from the Edges list in three passes, so each later layer draws over the
 * earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>Draws the tree's edges in three layers, each solid or dashed, with quiet edges faded.</summary>
    internal sealed class TalentEdgeMesh : EdgeGraphic
    {
        internal readonly List<TalentTreePathView.Edge> Edges = new List<TalentTreePathView.Edge>();

        internal override bool HasContent => Edges.Count > 0;

        protected override void Populate(VertexHelper vh, EdgePen pen)
        {
            // The list is walked once per layer; an edge whose layer is outside 0 to 2 is never
            // drawn.
            for (int layer = 0; layer < 3; layer++)
                foreach (TalentTreePathView.Edge edge in Edges)
                {
                    EdgeStyle style = edge.Style;
                    // Edges without points are skipped.
                    if (edge.Points == null || style.Layer != layer)
                        continue;
                    // Quiet edges take the pen's faded alpha; all others are opaque.
                    float alpha = style.Quiet ? pen.QuietAlpha : 1f;
                    if (style.Dashed)
                        EdgeStrips.Dashed(vh, edge.Points, pen, style.Core, style.Side, alpha);
                    else
                        EdgeStrips.Strip(vh, edge.Points, pen.Offsets, style.Core, style.Side, alpha);
                }
        }
    }
}
