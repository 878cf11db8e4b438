/*
 * Tracks prefabs loaded from the talent bundle and swaps their placeholder materials for live
 * Valheim materials. The first Track call subscribes ApplyAll to Jotunn's vanilla-prefabs event.
 * When that event fires, every tracked prefab is processed, and prefabs tracked afterwards are
 * processed at once. Apply covers particle renderers, including their trail materials, and mesh
 * renderers. Resolve turns a placeholder name into a vanilla material name and warns once for each
 * name that can't be found.
 */
using UnityEngine;
using Jotunn.Managers;

namespace Integration;

/// <summary>
/// Resolves the talent bundle's placeholder materials to the live Valheim materials.
///
/// Bundle materials named <c>talenttree_valheim_&lt;NAME&gt;[_mat]</c> are swapped for the
/// Valheim material named <c>&lt;NAME&gt;</c> once vanilla prefabs are available; a
/// material that can't be found keeps its placeholder and is warned about once.
/// </summary>
internal static class ValheimMaterials
{
    private const string PlaceholderPrefix = "talenttree_valheim_";
    private const string MaterialSuffix = "_mat";

    private static readonly System.Collections.Generic.List<GameObject> _tracked =
        new System.Collections.Generic.List<GameObject>();
    private static readonly System.Collections.Generic.HashSet<string> _warnedMissing =
        new System.Collections.Generic.HashSet<string>();
    private static bool _vanillaAvailable;
    private static bool _subscribed;

    /// <summary>Tracks a freshly loaded prefab and rebinds it once vanilla prefabs load.</summary>
    public static void Track(GameObject prefab)
    {
        // Null prefabs and prefabs already tracked are ignored, so the list holds each prefab only
        // once.
        if (prefab == null || _tracked.Contains(prefab)) return;
        _tracked.Add(prefab);

        // The handler is attached only once, on the first prefab tracked, so later Track calls
        // never subscribe it again.
        if (!_subscribed)
        {
            _subscribed = true;
            PrefabManager.OnVanillaPrefabsAvailable += ApplyAll;
        }

        // A prefab tracked after the event has fired missed that ApplyAll pass, so it is resolved
        // here.
        if (_vanillaAvailable) Apply(prefab);
    }

    private static void ApplyAll()
    {
        // Set before the loop so that any Track call from now on resolves its prefab immediately.
        _vanillaAvailable = true;
        foreach (GameObject prefab in _tracked)
        {
            // Destroyed Unity objects compare equal to null and are skipped, but they stay in the
            // list.
            if (prefab != null) Apply(prefab);
        }
    }

    private static void Apply(GameObject prefab)
    {
        // Passing true includes inactive children, so disabled parts of an effect also get
        // resolved.
        ParticleSystemRenderer[] psrs = prefab.GetComponentsInChildren<ParticleSystemRenderer>(true);
        foreach (ParticleSystemRenderer psr in psrs)
        {
            ResolveAll(psr);
            // Trail materials are not part of sharedMaterials, so they are resolved on their own
            // and replaced only when a match is found.
            Material trail = Resolve(psr.trailMaterial);
            if (trail != null) psr.trailMaterial = trail;
        }

        MeshRenderer[] meshes = prefab.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes) ResolveAll(mesh);
    }

    private static void ResolveAll(Renderer renderer)
    {
        Material[] materials = renderer.sharedMaterials;
        bool changed = false;
        // Each slot is replaced in the local array, and the array is written back only if at least
        // one slot changed.
        for (int i = 0; i < materials.Length; i++)
        {
            Material resolved = Resolve(materials[i]);
            if (resolved == null) continue;
            materials[i] = resolved;
            changed = true;
        }
        if (changed) renderer.sharedMaterials = materials;
    }

    private static Material Resolve(Material placeholder)
    {
        // Returns null for null or non-placeholder materials, and callers treat null as "keep as
        // is".
        if (placeholder == null || !placeholder.name.StartsWith(PlaceholderPrefix)) return null;

        string valheimName = placeholder.name.Substring(PlaceholderPrefix.Length);
        // The prefix and an optional trailing "_mat" are stripped, so "talenttree_valheim_X_mat"
        // and "talenttree_valheim_X" both look up "X".
        if (valheimName.EndsWith(MaterialSuffix)) valheimName = valheimName.Substring(0, valheimName.Length - MaterialSuffix.Length);

        Material vanilla = PrefabManager.Cache.GetPrefab<Material>(valheimName);
        if (vanilla != null) return vanilla;

        // The warning is keyed on the Valheim name, so it appears once per missing name across all
        // prefabs and renderers.
        if (_warnedMissing.Add(valheimName))
        {
            Jotunn.Logger.LogWarning(
                $"[ValheimMaterials] Valheim material '{valheimName}' is not loaded; " +
                $"'{placeholder.name}' stays as built.");
        }
        return null;
    }
}
