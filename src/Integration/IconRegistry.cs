using Core;
using System.Collections.Generic;
using System.Reflection;
using M2Core.Assets;
using TalentTree;
using UnityEngine;

namespace Integration
{
    /// <summary>
    /// Provides the talent icons as sprites addressable by talent id.
    /// 
    /// The sprites live in the asset bundle embedded in the plugin assembly as <c>talenttree_icons</c>.
    /// </summary>
    internal static class IconRegistry
    {
        private const string BundleRoot = "assets/talenttreeicons/baked/";

        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Icon for a talent id, or null when none was baked. A ring id
        /// falls back to the base node's icon.
        /// </summary>
        public static Sprite Get(string talentId)
        {
            // The exact key is tried first, then the id with its ring part stripped. Missing both
            // returns null.
            if (_sprites.TryGetValue(talentId, out Sprite sprite))
                return sprite;

            return TalentIds.TryStripRing(talentId, out string baseId) && _sprites.TryGetValue(baseId, out sprite)
                ? sprite
                : null;
        }

        public static void Register()
        {
            // A missing or failed bundle is logged and leaves the registry empty, so every Get
            // returns null.
            AssetBundle bundle = EmbeddedResources.LoadBundle(Assembly.GetExecutingAssembly(), "talenttree_icons");
            if (bundle == null)
            {
                Plugin.Log.LogError("TalentTree: Icon AssetBundle konnte nicht geladen werden.");
                return;
            }

            foreach (string assetName in bundle.GetAllAssetNames())
            {
                Sprite sprite = bundle.LoadAsset<Sprite>(assetName);
                // Assets that aren't sprites load as null and are skipped.
                if (sprite == null)
                {
                    continue; // textures, shaders, materials: not UI icons
                }

                // Keys come from asset paths, so lookups must use the same lower-case path form.
                string key = PathToKey(assetName);
                _sprites[key] = sprite;

                // The first ring icon seen claims its base key. A real base asset still replaces
                // it, because the exact-key write above always overwrites.
                if (TalentIds.TryStripRing(key, out string baseId) && !_sprites.ContainsKey(baseId))
                {
                    _sprites[baseId] = sprite; // ring icons stand in for their bases
                }
            }

            // Sprites stay alive without the AssetBundle object, so the container is released.
            bundle.Unload(false);
        }

        /// "assets/talenttreeicons/baked/hunter/hunters_mark.png" -> "hunter/hunters_mark":
        /// lower-cased, bundle root and file extension removed.
        private static string PathToKey(string assetPath)
        {
            // The path is lower-cased before the prefix check, so BundleRoot must stay lower case.
            // Paths outside the root keep their full path.
            string key = assetPath.ToLowerInvariant();
            if (key.StartsWith(BundleRoot)) key = key.Substring(BundleRoot.Length);

            // Only the last extension is cut: "a.b.png" becomes "a.b".
            int ext = key.LastIndexOf('.');
            if (ext >= 0) key = key.Substring(0, ext);

            return key;
        }
    }
}
