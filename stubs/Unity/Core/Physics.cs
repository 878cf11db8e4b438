// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine.
// Colliders and physics queries answered from the enabled colliders of active scene objects by distance; bodies are not simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// Always the collider's own transform. Unity returns the transform of the attached
        /// Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds
        {
            get
            {
                Segment(out Vector3 a, out Vector3 b, out float r);
                var box = new Bounds(a, Vector3.one * (2f * r));
                box.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
                return box;
            }
        }

        // The shape in world space as a segment with a radius (a sphere when both ends meet).
        internal abstract void Segment(out Vector3 a, out Vector3 b, out float radius);

        // Distance from the segment pq to the shape (0 when they touch), with the closest points on each.
        internal virtual float Distance(Vector3 p, Vector3 q, out Vector3 onSegment, out Vector3 onShape)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Physics.ClosestPoints(p, q, a, b, out onSegment, out Vector3 core);
            Vector3 away = onSegment - core;
            float d = away.magnitude;
            onShape = d > r ? core + away / d * r : onSegment;
            return Mathf.Max(0f, d - r);
        }

        internal static float MaxScale(Transform t) { Vector3 s = t.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void Segment(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = radius * MaxScale(transform); }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 axis = Vector3.zero;
            axis[direction] = Mathf.Max(0f, height * 0.5f - radius);
            a = transform.TransformPoint(center - axis);
            b = transform.TransformPoint(center + axis);
            // The radius scales by the largest of all three axes and the half-axis by the scale
            // along the axis. Unity scales the radius only by the larger of the two axes across
            // the capsule, so a non-uniform scale gives a different shape here.
            r = radius * MaxScale(transform);
        }
    }

    // Measured as its axis-aligned world bounds.
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Segment(out Vector3 a, out Vector3 b, out float r) { a = b = bounds.center; r = 0f; }

        public override Bounds bounds
        {
            get
            {
                var box = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    box.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i >> 1 & 2) - 1))));
                return box;
            }
        }

        internal override float Distance(Vector3 p, Vector3 q, out Vector3 onSegment, out Vector3 onShape)
        {
            Bounds box = bounds;
            float best = float.MaxValue;
            onSegment = onShape = p;
            // Tests only 17 evenly spaced points of the segment against the bounds. For long
            // segments the distance is therefore approximate, unlike Unity's exact oriented-box
            // test.
            for (int i = 0; i <= 16; i++)
            {
                Vector3 s = Vector3.Lerp(p, q, i / 16f), c = box.ClosestPoint(s);
                float d = (s - c).magnitude;
                if (d < best) { best = d; onSegment = s; onShape = c; }
            }
            return best;
        }
    }

    // Holds the body's velocity; bodies are not simulated.
    public sealed class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 linearVelocity { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers)
        {
            // UseGlobal is treated as Collide, which matches Unity only while
            // Physics.queriesHitTriggers keeps its default of true.
            bool withTriggers = triggers != QueryTriggerInteraction.Ignore;
            foreach (GameObject go in Scene.Objects.ToArray())
                if (go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (c.enabled && (withTriggers || !c.isTrigger)) yield return c;
        }

        private static Collider[] Overlap(Vector3 a, Vector3 b, float radius, int layerMask, QueryTriggerInteraction triggers) =>
            Colliders(layerMask, triggers).Where(c => c.Distance(a, b, out _, out _) <= radius).ToArray();

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(point1, point2, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        private static bool Cast(Vector3 a, Vector3 b, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            RaycastHit[] hits = CastAll(a, b, radius, direction, maxDistance, layerMask, triggers);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        private static RaycastHit[] CastAll(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, triggers))
                if (Sweep(c, a, b, radius, direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Moves the segment ab (with a radius) along the direction by the free distance each step until it touches the collider.
        // A collider that the shape already overlaps at the start is not hit, as in Unity.
        internal static bool Sweep(Collider c, Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            direction = direction.normalized;
            if (direction == Vector3.zero || c.Distance(a, b, out _, out _) <= radius) return false;
            float t = 0f;
            // Stops after 200 steps even when t is still within maxDistance. A shape that grazes a
            // collider and closes the gap slowly can therefore be reported as a miss.
            for (int i = 0; i < 200 && t <= maxDistance; i++)
            {
                float gap = c.Distance(a + direction * t, b + direction * t, out Vector3 onSegment, out Vector3 onShape) - radius;
                if (gap < 1E-03f)
                {
                    Vector3 normal = (onSegment - onShape).normalized;
                    hit = new RaycastHit { point = onShape, normal = normal == Vector3.zero ? -direction : normal, distance = t, collider = c };
                    return true;
                }
                t += gap;
            }
            return false;
        }

        // Closest points between the segments p1q1 and p2q2.
        internal static void ClosestPoints(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            if (a <= 1E-09f && e <= 1E-09f) { s = t = 0f; }
            else if (a <= 1E-09f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1E-09f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
