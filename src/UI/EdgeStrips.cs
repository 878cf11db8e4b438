using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Every mark the tree draws along an edge is a strip built from the points the edge is drawn
    // through.
    internal static class EdgeStrips
    {
        // Furthest a miter may spread from a corner of the outline, as a multiple of the ribbon's
        // half width. A sharper fold is capped so the outline does not cross itself.
        private const float MaxMiter = 1.5f;
        // Reused between strips so drawing many strips is not a scatter of allocations each time.
        private static readonly List<Vector2> Miters = new List<Vector2>();
        /// <summary>
        /// Shared by Part, Dashed and Flush as the points of the strip being built, so strips must
        /// be built one at a time.
        /// </summary>
        private static readonly List<Vector2> Buffer = new List<Vector2>();

        // A flat ribbon along pts, a triangle strip, outer edges and the core in the middle. Two
        // triangles per step.
        internal static void Strip(VertexHelper vh, IReadOnlyList<Vector2> pts,
            float[] offsets, Color core, Color side, float alpha)
        {
            ComputeMiters(pts);
            int firstVert = vh.currentVertCount;

            int n = pts.Count;
            int w = offsets.Length;
            // Every vertex samples the texture at the same centre point, so the ribbon's shape
            // across its width comes from the vertex colours alone.
            Vector2 centre = new Vector2(0.5f, 0.5f);
            Color koCore = core; koCore.a *= alpha;
            Color koSide = side; koSide.a *= alpha;
            // The two outside edges of the ribbon fade to clear.
            Color koWisp = new Color(koSide.r, koSide.g, koSide.b, 0f);

            // Vertices are laid out point by point, the vertex for point i and offset j sitting at
            // firstVert + i * w + j. With five offsets, 0 and 4 are clear, 2 is core, and 1 and 3
            // are side.
            for (int i = 0; i < n; i++)
                for (int j = 0; j < w; j++)
                    vh.AddVert(pts[i] + Miters[i] * offsets[j],
                        j == 0 || j == w - 1 ? koWisp : j == w / 2 ? koCore : koSide, centre);

            for (int i = 0; i < n - 1; i++)
                for (int j = 0; j < w - 1; j++)
                {
                    // Each cell between offsets j and j+1 at points i and i+1 is split into two
                    // triangles.
                    int a = firstVert + i * w + j;
                    int b = a + w;
                    vh.AddTriangle(a, a + 1, b + 1);
                    vh.AddTriangle(a, b + 1, b);
                }
        }

        // The sub range a to b of a mark drawn along pts, walking the points's own length, so a
        // mark starting part way along stops exactly where one ending at the same part way does.
        internal static void Part(VertexHelper vh, Vector2[] pts, float[] lengths,
            float a, float b, float[] offsets, Color core, Color side, float alpha)
        {
            // An empty or reversed range, or fewer than two points, draws nothing.
            if (b - a <= 0.0001f || pts.Length < 2) return;
            // lengths holds the distance walked to each point, so the last entry is the whole
            // length. With total 200, a = 0.25 and b = 0.5 select 50 to 100.
            float total = lengths[lengths.Length - 1];
            if (total <= 0f) return;
            float from = a * total, to = b * total;

            Buffer.Clear();
            for (int i = 1; i < pts.Length; i++)
            {
                float fromT = lengths[i - 1], toT = lengths[i];
                float segment = toT - fromT;
                // Segments wholly before the start, wholly after the end, or of zero length add no
                // points.
                if (toT < from || fromT > to || segment <= 0f) continue;
                // The first segment kept adds the start point cut at from. Each one adds its end,
                // cut at to.
                if (Buffer.Count == 0) Buffer.Add(Vector2.Lerp(pts[i - 1], pts[i], Mathf.Clamp01((from - fromT) / segment)));
                Buffer.Add(Vector2.Lerp(pts[i - 1], pts[i], Mathf.Clamp01((to - fromT) / segment)));
                // The segment holding the end of the range is the last one needed.
                if (toT >= to) break;
            }
            if (Buffer.Count >= 2) Strip(vh, Buffer, offsets, core, side, alpha);
        }

        // Dashes measured along the polyline, so they keep their shape around the bends of a
        // smoothed edge instead of restarting in whatever direction each segment happens to run.
        internal static void Dashed(VertexHelper vh, Vector2[] pts, EdgePen pen,
            Color core, Color side, float alpha)
        {
            float on = pen.Dash;
            float step = on + pen.Gap;
            float walked = 0f;
            Buffer.Clear();
            for (int i = 0; i < pts.Length - 1; i++)
            {
                Vector2 a = pts[i], b = pts[i + 1];
                float length = (b - a).magnitude;
                float t = 0f;
                while (t < length)
                {
                    // The phase runs on the distance walked over all segments, so a dash carries
                    // on across a corner. With Dash 6 and Gap 4 the step is 10, and at 13 along
                    // the phase is 3, leaving 3 still to draw.
                    float phase = (walked + t) % step;
                    bool draw = phase < on;
                    float run = draw ? Mathf.Min(on - phase, length - t) : Mathf.Min(step - phase, length - t);
                    if (draw)
                    {
                        if (Buffer.Count == 0) Buffer.Add(Vector2.Lerp(a, b, t / length));
                        Buffer.Add(Vector2.Lerp(a, b, (t + run) / length));
                        // A drawn stretch that reaches the end of the dash ships its strip now.
                        if (phase + run >= on - 0.001f) Flush(vh, pen.Offsets, core, side, alpha);
                    }
                    else Flush(vh, pen.Offsets, core, side, alpha);
                    // The minimum advance keeps the loop moving when run comes out as zero or
                    // close to it.
                    t += Mathf.Max(run, 0.001f);
                }
                walked += length;
            }
            // Ships a dash still open when the line ends.
            Flush(vh, pen.Offsets, core, side, alpha);
        }

        private static void Flush(VertexHelper vh, float[] offsets, Color core, Color side, float alpha)
        {
            if (Buffer.Count >= 2) Strip(vh, Buffer, offsets, core, side, alpha);
            Buffer.Clear();
        }

        private static void ComputeMiters(IReadOnlyList<Vector2> pts)
        {
            Miters.Clear();
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                Vector2 toThis = i > 0 ? (pts[i] - pts[i - 1]).normalized : Vector2.zero;
                Vector2 toNext = i < n - 1 ? (pts[i + 1] - pts[i]).normalized : Vector2.zero;
                Vector2 tangent = i == 0 ? toNext : i == n - 1 ? toThis : toThis + toNext;
                // Opposite directions or repeated points cancel to no tangent. The next direction
                // is used then, or the x axis if there is none.
                if (tangent.sqrMagnitude < 1e-8f) tangent = toNext.sqrMagnitude > 0f ? toNext : Vector2.right;
                tangent.Normalize();
                Vector2 normal = new Vector2(-tangent.y, tangent.x);
                // The outline is parallel to the segments, so its offset from the line is the
                // segment's normal, and has to be stretched by 1 / cos(half the fold) so it
                // still sits on the junction and crosses both outlines there at the same distance.
                float stretch = 1f;
                if (i > 0 && i < n - 1)
                {
                    Vector2 toNormal = new Vector2(-toThis.y, toThis.x);
                    float along = Vector2.Dot(normal, toNormal);
                    // along is the cosine of half the fold. At a 90 degree fold it is about 0.707,
                    // giving a stretch of about 1.41. Folds past about 96 degrees are held at
                    // MaxMiter.
                    stretch = along > 0.01f ? Mathf.Min(1f / along, MaxMiter) : MaxMiter;
                }
                Miters.Add(normal * stretch);
            }
        }
    }
}
