/*
 * Spawns a short-lived object whose LineRenderer draws a jittered arc between two world points,
 * reusing one lazily created material across arcs, and destroys it after Lifetime seconds.
 */
using UnityEngine;

namespace Talents.Warcaller.Effects;

// Short-lived jagged line drawn between two chained targets.
public static class ChainLightningArc
{
    private const float Lifetime = 0.3f;
    private const int Segments = 8;
    private static Material _lineMaterial;

    public static void Spawn(Vector3 from, Vector3 to)
    {
        // Points under 0.1 units apart (squared 0.01) draw nothing, which also avoids normalizing
        // a near-zero direction.
        if ((to - from).sqrMagnitude < 0.01f) return;

        var go = new GameObject("ChainLightningArc");
        LineRenderer line = go.AddComponent<LineRenderer>();
        line.useWorldSpace = true;
        // Eight segments need nine positions, indices 0 through Segments.
        line.positionCount = Segments + 1;
        line.numCornerVertices = 2;
        line.numCapVertices = 2;

        Vector3 dir = (to - from).normalized;
        Vector3 side = Vector3.Cross(dir, Vector3.up).normalized;
        // A vertical direction makes the cross with up near zero, so the right axis supplies the
        // sideways offset instead.
        if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(dir, Vector3.right).normalized;

        for (int i = 0; i <= Segments; i++)
        {
            Vector3 point = Vector3.Lerp(from, to, i / (float)Segments);
            // Inner points are jittered sideways and vertically; the endpoints stay on the targets.
            if (i > 0 && i < Segments)
            {
                point += side * Random.Range(-0.4f, 0.4f);
                point += Vector3.up * Random.Range(-0.2f, 0.2f);
            }
            line.SetPosition(i, point);
        }

        line.startWidth = 0.08f;
        line.endWidth = 0.04f;
        line.startColor = new Color(0.6f, 0.9f, 1f, 1f);
        line.endColor = new Color(0.6f, 0.9f, 1f, 0f);
        line.material = GetLineMaterial();

        Object.Destroy(go, Lifetime);
    }

    private static Material GetLineMaterial()
    {
        if (_lineMaterial != null) return _lineMaterial;

        Shader shader = Shader.Find("Particles/Additive") ?? Shader.Find("Sprites/Default");
        // If neither shader is found, null is returned and the lookup runs again on the next
        // spawn.
        if (shader != null) _lineMaterial = new Material(shader);
        return _lineMaterial;
    }
}
