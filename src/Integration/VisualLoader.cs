/*
 * Provides talent visual effects and their client-side visibility. VfxRegistry loads every
 * GameObject from the embedded talenttree_vfx bundle once and maps it by a lowercase file-name
 * key. VfxVisibility binds three config toggles and raises Changed when any of them changes, and
 * TalentVfxVisibility, added to spawned effect objects, applies its category's toggle on Awake and
 * again on each Changed until it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using TalentTree;
using UnityEngine;

namespace Integration
{
    // Resolves effect visual keys against the TalentTree AssetBundle. Each
    // prefab in the bundle is loaded once, cached by its key and tracked
    // with ValheimMaterials.
    internal static class VfxRegistry
    {
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        public static GameObject Get(string vfxKey)
        {
            // Keys are lowercase names without folder or extension, so lookups must use that form.
            return _prefabs.TryGetValue(vfxKey, out var prefab) ? prefab : null;
        }

        public static IEnumerable<GameObject> All => _prefabs.Values;

        public static void Register()
        {
            // Already loaded, so later calls do nothing; if loading produced no prefabs, the next
            // call tries again.
            if (_prefabs.Count > 0) return;

            var bundle = M2Core.Assets.EmbeddedResources.LoadBundle(
                Assembly.GetExecutingAssembly(), "talenttree_vfx");
            if (bundle == null)
            {
                Plugin.Log.LogError(
                    "TalentTree: VFX AssetBundle konnte nicht geladen werden.");
                return;
            }

            foreach (var assetPath in bundle.GetAllAssetNames())
            {
                var prefab = bundle.LoadAsset<GameObject>(assetPath);
                // Assets that are not GameObjects load as null and are skipped.
                if (prefab == null) continue;

                // Two assets with the same file name in different folders share one key, and the
                // later one replaces the earlier.
                _prefabs[PathToKey(assetPath)] = prefab;
                ValheimMaterials.Track(prefab);
            }

            // Unload(false) releases the bundle itself while the loaded prefabs stay usable from
            // the cache.
            bundle.Unload(false);
        }

        /// <summary>
        /// Example: "Assets/VFX/Storm.prefab" becomes "assets/vfx/storm.prefab", then
        /// "storm.prefab", then "storm".
        /// </summary>
        private static string PathToKey(string assetPath)
        {
            var key = assetPath.ToLowerInvariant();
            var slash = key.LastIndexOf('/');
            if (slash >= 0) key = key.Substring(slash + 1);
            var dot = key.LastIndexOf('.');
            if (dot >= 0) key = key.Substring(0, dot);
            return key;
        }
    }

    // ---- Visual effect visibility (client-side; only shows/hides effects) ----

    internal static class VfxVisibility
    {
        public static ConfigEntry<bool> ShowHandEffects;
        public static ConfigEntry<bool> ShowBuffEffects;
        public static ConfigEntry<bool> ShowDebuffEffects;

        public static event Action Changed;

        public static void Register(ConfigFile config)
        {
            ShowHandEffects = config.Bind("VisualEffects", "ShowHandEffects", true,
                "Show talent effects on hands and weapons (e.g. Feint, Flow, Storm Lord). Only affects what you see.");
            ShowBuffEffects = config.Bind("VisualEffects", "ShowBuffEffects", true,
                "Show talent effects on players (e.g. Warden, Last Bastion, Lifeline). Only affects what you see.");
            ShowDebuffEffects = config.Bind("VisualEffects", "ShowDebuffEffects", true,
                "Show talent effects on enemies (e.g. Hamstring, Cripple, Chain Lightning). Only affects what you see.");

            ShowHandEffects.SettingChanged += OnSettingChanged;
            ShowBuffEffects.SettingChanged += OnSettingChanged;
            ShowDebuffEffects.SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// Any category other than Hand and Buff uses the debuff toggle. Before Register has bound
        /// the entries, every category counts as visible.
        /// </summary>
        public static bool IsVisible(VfxCategory category)
        {
            var entry = category switch
            {
                VfxCategory.Hand => ShowHandEffects,
                VfxCategory.Buff => ShowBuffEffects,
                _ => ShowDebuffEffects,
            };
            return entry == null || entry.Value;
        }

        private static void OnSettingChanged(object sender, EventArgs e) => Changed?.Invoke();
    }

    // Attached to runtime-instantiated talent VFX objects; shows or hides
    // their children according to the setting for its category.
    internal sealed class TalentVfxVisibility : MonoBehaviour
    {
        public VfxCategory Category;

        private void Awake()
        {
            // Applies once immediately so a new object starts in the right state, then follows
            // later setting changes; OnDestroy removes the handler so the static event does not
            // call into a destroyed object.
            Apply();
            VfxVisibility.Changed += Apply;
        }

        private void OnDestroy() => VfxVisibility.Changed -= Apply;

        // Toggle immediate children by activeSelf.
        private void Apply()
        {
            var visible = VfxVisibility.IsVisible(Category);
            // Only direct children are toggled, leaving this object active so it keeps its
            // handler; SetActive is called only when the state actually differs.
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf != visible) child.gameObject.SetActive(visible);
            }
        }
    }
}
