using UnityEngine;

namespace Talents.Warcaller.Effects;

/// <summary>
/// The arc drawn between chained targets — a short-lived zigzag
/// LineRenderer on a throwaway GameObject, spawned client-side each time a
/// hop lands. Purely a client-local visual: nothing syncs, nothing saves.
/// </summary>
public static class ChainLightningArc
{
    const float Lifetime = 0.3f;
    const int Segments = 8;

    // Shared across calls so every arc reuses one material.
    private static Material _lineMaterial;

    public static void Spawn(Vector3 from, Vector3 to)
    {
        // Endpoints closer than 0.1m would produce a degenerate axis, so no arc is drawn.
        if ((to - from).sqrMagnitude < 0.01f) return;

        GameObject go = new GameObject("ChainLightningArc");
        LineRenderer line = go.AddComponent<LineRenderer>();
        line.useWorldSpace = true;
        line.positionCount = Segments + 1;
        line.numCornerVertices = 2;
        line.numCapVertices = 2;

        // Each interior vertex sits on the straight line's Segments slices,
        // jittered off it along a side/up basis — the endpoints (slice 0
        // and Segments) stay pinned so the arc meets both targets exactly.
        Vector3 axis = (to - from).normalized;
        Vector3 side = Vector3.Cross(axis, Vector3.up).normalized;
        // A vertical hop makes the up cross product vanish; world right gives a usable side axis
        // instead.
        if (side.sqrMagnitude < 0.01f)
            side = Vector3.Cross(axis, Vector3.right).normalized;
        for (int i = 0; i <= Segments; i++)
        {
            float t = i / (float)Segments;
            Vector3 point = Vector3.Lerp(from, to, t);
            if (i > 0 && i < Segments)
            {
                // Jitter is at most 0.4m sideways and 0.2m vertically, fresh for every arc.
                point += side * Random.Range(-0.4f, 0.4f);
                point += Vector3.up * Random.Range(-0.2f, 0.2f);
            }
            line.SetPosition(i, point);
        }

        line.startWidth = 0.08f;
        line.endWidth = 0.04f;
        line.startColor = new Color(0.6f, 0.9f, 1.0f, 1.0f);
        line.endColor = new Color(0.6f, 0.9f, 1.0f, 0.0f);
        line.material = GetLineMaterial();

        // Each arc destroys itself after 0.3s, so spawned objects do not accumulate.
        UnityEngine.Object.Destroy(go, Lifetime);
    }

    private static Material GetLineMaterial()
    {
        if (_lineMaterial != null) return _lineMaterial;

        // Additive shader first; plain sprite shader is the fallback when
        // Find returns null.
        Shader shader = Shader.Find("Particles/Additive") ?? Shader.Find("Sprites/Default");
        // If neither shader is found the material stays null and is looked up again on the next
        // call.
        if (shader != null)
            _lineMaterial = new Material(shader);
        return _lineMaterial;
    }
}
