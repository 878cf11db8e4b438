using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Integration;

/// Turns the placeholder materials of borrowed Valheim VFX into the real asset.
///
/// <para>A placeholder material is named with a fixed prefix and suffix around the
/// name of the Valheim material it stands for. Once Valheim's own prefabs are
/// loaded, each tracked prefab's renderers have their placeholders swapped for the
/// real material looked up by that name. Renderers are edited through
/// sharedMaterials, so no per-object copies are made.</para>
internal static class ValheimMaterials
{
    private const string PlaceholderPrefix = "talenttree_valheim_";
    private const string MaterialSuffix = "_mat";

    private static readonly List<GameObject> _tracked = new();
    private static readonly HashSet<string> _warnedMissing = new();
    private static bool _vanillaAvailable;
    private static bool _subscribed;

    /// Tracks a borrowed-VFX prefab and, if the vanilla prefabs are already loaded,
    /// applies at once; otherwise the VanillaPrefabsReady subscription applies it.
    public static void Track(GameObject prefab)
    {
        // Null and repeat entries are ignored. A tracked prefab that is later destroyed stays in
        // the list and is skipped in ApplyAll.
        if (prefab == null || _tracked.Contains(prefab)) return;
        _tracked.Add(prefab);

        if (!_subscribed)
        {
            // The subscription is made once, on the first Track. Every later raise of the event
            // re-applies all tracked prefabs.
            _subscribed = true;
            M2Core.Content.GameData.VanillaPrefabsReady += ApplyAll;
        }

        // Once vanilla prefabs are ready, newly tracked prefabs are resolved at once instead of
        // waiting for another event.
        if (_vanillaAvailable) Apply(prefab);
    }

    private static void ApplyAll()
    {
        // The flag is set before the loop, so any Track call made from here on applies directly.
        _vanillaAvailable = true;
        foreach (var prefab in _tracked) if (prefab != null) Apply(prefab);
    }

    private static void Apply(GameObject prefab)
    {
        foreach (var pr in prefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
        {
            ResolveAll(pr);
            // The trail material is not among sharedMaterials, so it is resolved on its own and
            // kept if it has no match.
            var trail = Resolve(pr.trailMaterial);
            if (trail != null) pr.trailMaterial = trail;
        }

        foreach (var mr in prefab.GetComponentsInChildren<MeshRenderer>(true))
            ResolveAll(mr);
    }

    private static void ResolveAll(Renderer renderer)
    {
        // Slots without a registered placeholder pass through.
        var materials = renderer.sharedMaterials;
        bool changed = false;
        for (int i = 0; i < materials.Length; i++)
        {
            var resolved = Resolve(materials[i]);
            if (resolved == null) continue;
            materials[i] = resolved;
            changed = true;
        }

        // sharedMaterials hands back a copy of the array, so edits only take effect through this
        // write-back. Skipping it when nothing changed avoids a needless reassignment.
        if (changed) renderer.sharedMaterials = materials;
    }

    private static Material Resolve(Material placeholder)
    {
        if (placeholder == null || !placeholder.name.StartsWith(PlaceholderPrefix)) return null;
        // "talenttree_valheim_smoke_mat" looks up "smoke".
        var name = placeholder.name.Substring(PlaceholderPrefix.Length);
        // The suffix is optional. A name without it is looked up as it stands.
        if (name.EndsWith(MaterialSuffix)) name = name.Substring(0, name.Length - MaterialSuffix.Length);
        var real = M2Core.Assets.AssetLookup.Find<Material>(name);
        if (real != null) return real;
        // Warn once per missing material; the placeholder stays.
        if (_warnedMissing.Add(name))
            TalentTree.Plugin.Log.LogWarning(
                $"[ValheimMaterials] Valheim material '{name}' is not loaded; '{placeholder.name}' stays as built.");
        // Null tells callers to leave the slot alone. It covers both non-placeholders and
        // materials that are not loaded.
        return null;
    }
}
