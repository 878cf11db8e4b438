using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // UI-Pfad-Komponente: zweifarbige Bezier-Kurve mit dunklem Rand-Strip und
    // hellerem Inner-Strip. Miter-Joins für scharfe Ecken.
    public sealed class UIBezierPath : MaskableGraphic
    {
        public float BorderThickness = 10f;
        public float InnerThickness  = 6f;
        public int   Segments        = 16;
        public Color BorderColor     = new Color(0f, 0f, 0f, 0.8f);
        public Color InnerColor      = new Color(1f, 1f, 1f, 0.6f);

        // Endpunkte lokal zu diesem RectTransform; Mesh wird per Bezier aufgespannt.
        public Vector2 From;
        public Vector2 To;
        public Vector2 Control;
        private Vector2[] _points;       // Polyline
        private Vector2[] _segNormals;   // Normale pro Segment
        private Vector2[] _miters;       // Miter-Normale pro Vertex (an Joints)

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // At least 4 segments, so the arrays and the norms[segs - 1] access are valid even for
            // Segments of 0 or less.
            int segs = Mathf.Max(4, Segments);
            int vCount = segs + 1;
            // Arrays nur neu anlegen wenn sich die Segmentzahl geändert hat.
            if (_points == null || _points.Length != vCount)
            {
                _points     = new Vector2[vCount];
                _segNormals = new Vector2[segs];
                _miters     = new Vector2[vCount];
            }
            Vector2[] pts     = _points;
            Vector2[] norms   = _segNormals;
            Vector2[] miters  = _miters;

            for (int i = 0; i <= segs; i++)
            {
                // Points are evenly spaced in t, not in arc length, so segments are denser where
                // the curve moves slowly.
                float t = (float)i / segs;
                pts[i] = Bezier(From, Control, To, t);
            }

            // Pro Segment: Normale (links).
            for (int i = 0; i < segs; i++)
            {
                Vector2 d = pts[i + 1] - pts[i];
                // Almost coincident points, for example From equal to To, fall back to a
                // horizontal direction so the normal is never NaN.
                if (d.sqrMagnitude > 1e-4f) d.Normalize(); else d = Vector2.right;
                norms[i] = new Vector2(-d.y, d.x);
            }
            // Miter je Vertex: Mittelwert der beiden angrenzenden Segment-Normalen, normalisiert,
            // mit einem vorsichtigen Stretch (Cap, damit an spitzen Ecken nichts explodiert).
            miters[0]     = norms[0];
            miters[segs]  = norms[segs - 1];
            for (int i = 1; i < segs; i++)
            {
                Vector2 nA = norms[i - 1];
                Vector2 nB = norms[i];
                Vector2 avg = nA + nB;
                float len = avg.magnitude;
                // Opposite normals on a full reversal average to nearly zero; the previous normal
                // is used instead.
                if (len < 1e-3f) { miters[i] = nA; continue; }
                avg /= len;
                // Stretch, damit die Kante am Joint gleich dick bleibt:
                // dist(perp) = thickness / dot(avg, nB).
                float dot = Vector2.Dot(avg, nB);
                // Example: normals 90 degrees apart give dot of about 0.707 and stretch 1.41;
                // sharper joints hit the 1.5 cap, so very acute corners come out thinner than the
                // set thickness.
                float stretch = dot > 0.01f ? 1f / dot : 1.5f;
                stretch = Mathf.Min(stretch, 1.5f); // hard cap against nested corner peaks
                miters[i] = avg * stretch;
            }

            // Rand-Strip: zwei Vertices pro Punkt (links, rechts), zwei Dreiecke pro Segment.
            float halfBorder = BorderThickness * 0.5f;
            Color32 borderCol = BorderColor;
            for (int i = 0; i <= segs; i++)
            {
                vh.AddVert(pts[i] + miters[i] * halfBorder, borderCol, Vector4.zero);
                vh.AddVert(pts[i] - miters[i] * halfBorder, borderCol, Vector4.zero);
            }
            for (int i = 0; i < segs; i++)
            {
                // Vertices come in left/right pairs, so pair i starts at 2*i and each quad joins
                // pairs i and i + 1.
                int v = i * 2;
                vh.AddTriangle(v,     v + 1, v + 2);
                vh.AddTriangle(v + 1, v + 3, v + 2);
            }

            // Schmalerer Inner-Strip darüber.
            float halfInner = InnerThickness * 0.5f;
            Color32 innerCol = InnerColor;
            // Inner vertices follow the 2*(segs+1) border vertices; being added later they draw on
            // top of the border.
            int innerStart = vCount * 2;
            for (int i = 0; i <= segs; i++)
            {
                vh.AddVert(pts[i] + miters[i] * halfInner, innerCol, Vector4.zero);
                vh.AddVert(pts[i] - miters[i] * halfInner, innerCol, Vector4.zero);
            }
            for (int i = 0; i < segs; i++)
            {
                int v = innerStart + i * 2;
                vh.AddTriangle(v,     v + 1, v + 2);
                vh.AddTriangle(v + 1, v + 3, v + 2);
            }
        }

        /// <summary>
        /// Changes to From, To, Control or the style fields are only shown after this marks the
        /// mesh for rebuilding.
        /// </summary>
        public void Refresh() => SetVerticesDirty();

        private static Vector2 Bezier(Vector2 a, Vector2 c, Vector2 b, float t)
        {
            float u = 1 - t;
            // Quadratic Bezier: t = 0 gives a, t = 1 gives b, and c pulls the curve without lying
            // on it.
            return u * u * a + 2 * u * t * c + t * t * b;
        }

        // Kontrollpunkt für einen radialen Bogen zwischen from und to; ohne Krümmung die Mitte.
        public static Vector2 RadialControlPoint(Vector2 from, Vector2 to, float curvature)
        {
            Vector2 mid = (from + to) * 0.5f;
            if (curvature <= 0.0001f) return mid;
            float fromMag = from.magnitude;
            float toMag   = to.magnitude;
            // A point at the centre has no angle, so the straight midpoint is used.
            if (fromMag < 1e-3f || toMag < 1e-3f) return mid;
            float fromAngle = Mathf.Atan2(from.y, from.x);
            float toAngle   = Mathf.Atan2(to.y,   to.x);
            float angleSpan = Mathf.Abs(Mathf.DeltaAngle(fromAngle * Mathf.Rad2Deg, toAngle * Mathf.Rad2Deg));
            // Curvature ramps in over the first 30 degrees of angular span; 15 degrees apart uses
            // half of it.
            float arcFactor = Mathf.Clamp01(angleSpan / 30f);
            float amt = curvature * arcFactor;
            if (amt < 1e-3f) return mid;
            // DeltaAngle takes the shortest signed way, so the arc bends around the near side of
            // the circle.
            float signedAngle = Mathf.DeltaAngle(fromAngle * Mathf.Rad2Deg, toAngle * Mathf.Rad2Deg) * Mathf.Deg2Rad;
            float midAngle = fromAngle + signedAngle * 0.5f;
            // The control point sits on the mid angle at the mean radius, scaled down by amt; for
            // radii 100 and 200 with amt 0.2 it lies at radius 120.
            float meanMag = (fromMag + toMag) * 0.5f * (1f - amt);
            return new Vector2(Mathf.Cos(midAngle) * meanMag, Mathf.Sin(midAngle) * meanMag);
        }
    }
}
