/*
 * Draws one expanding ring as a mesh of four concentric rows stitched around a circle centred on
 * the graphic's origin. The alpha of each row fades the trail inside the front and adds a thin
 * fringe outside it. Set stores radius, width and alpha and marks the mesh dirty only when one of
 * them changes. OnPopulateMesh then rebuilds everything from those three values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // A disc with a transparent middle: one expanding ring with a fading trail behind it.
    internal sealed class TalentShockwave : MaskableGraphic
    {
        private const float TrailMiddle = 0.35f;
        private const float FrontShare = 0.08f;
        private const float UnitsPerSegment = 200f;
        private const int MinSegments = 48;
        private const int MaxSegments = 192;

        private float _radius, _width, _alpha;

        public void Set(float radius, float width, float alpha)
        {
            // Compared as well as stored, because this is called every frame of a fast animation.
            if (Mathf.Approximately(radius, _radius) && Mathf.Approximately(width, _width) && Mathf.Approximately(alpha, _alpha)) return;
            _radius = radius;
            _width = width;
            _alpha = alpha;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // Nothing is drawn when the ring is nearly transparent or its radius is at most 1.
            if (_alpha <= 0.001f || _radius <= 1f) return;

            // The trail is opaque at its front edge and fades back to nothing behind it.
            _rowRadii[0] = Mathf.Max(0f, _radius - _width);
            _rowRadii[1] = Mathf.Max(0f, _radius - _width * TrailMiddle);
            _rowRadii[2] = _radius;
            // The outer fringe is capped at half the radius, so a wide wave on a small ring keeps
            // a short fringe.
            _rowRadii[3] = _radius + Mathf.Min(_width * FrontShare, _radius * 0.5f);

            Color c = color;
            // For example, a radius of 20000 gives 100 segments. Any radius up to 9600 gets the
            // minimum of 48, and large radii stop at 192.
            int segments = Mathf.Clamp(Mathf.CeilToInt(_radius / UnitsPerSegment), MinSegments, MaxSegments);
            int rowsPerRing = _rowRadii.Length;
            // Running to segments inclusive adds a closing column at 2π that repeats the first
            // one, so the last quad gets its own vertices and needs no wrapped index.
            for (int i = 0; i <= segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                for (int row = 0; row < rowsPerRing; row++)
                    vh.AddVert(dir * _rowRadii[row],
                        new Color(c.r, c.g, c.b, c.a * _alpha * RowAlphas[row]),
                        Vector2.zero);
            }
            for (int i = 0; i < segments; i++)
                for (int row = 0; row < rowsPerRing - 1; row++)
                {
                    // Each vertex sits at column times four plus its row. The indices need no
                    // offset because vh was cleared at the start.
                    int a = i * rowsPerRing + row;
                    int b = a + rowsPerRing;
                    vh.AddTriangle(a, a + 1, b + 1);
                    vh.AddTriangle(a, b + 1, b);
                }
        }

        private readonly float[] _rowRadii = new float[4];
        /// <summary>
        /// Alpha for each row from inner to outer: zero at the trail's tail, 0.45 in the middle,
        /// full at the front and zero at the fringe.
        /// </summary>
        private static readonly float[] RowAlphas = { 0f, 0.45f, 1f, 0f };
    }
}
