/*
 * Loads every sprite from an embedded asset bundle into a dictionary keyed by a normalized asset
 * path, and answers icon lookups by id. Register must run before Get can find anything. Both
 * methods also use the id with its ring prefix removed through TalentIds.TryStripRing, so a sprite
 * can be found under its full or its bare id.
 */
using Jotunn.Utils;
using Logger = Jotunn.Logger;
using System.Collections.Generic;
using UnityEngine;

namespace Integration
{
    internal static class IconRegistry
    {
        private const string BundleRoot = "assets/talenttreeicons/baked/";
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Returns null rather than throwing for an id that is not registered.
        /// </summary>
        public static Sprite Get(string talentId)
        {
            if (_sprites.TryGetValue(talentId, out var s)) return s;
            // Fall back to the id with its ring prefix stripped.
            return Core.TalentIds.TryStripRing(talentId, out var bare) && _sprites.TryGetValue(bare, out s) ? s : null;
        }

        public static void Register()
        {
            var bundle = AssetUtils.LoadAssetBundleFromResources("talenttree_icons", System.Reflection.Assembly.GetExecutingAssembly());
            if (bundle == null)
            {
                Logger.LogError("TalentTree: Icon AssetBundle konnte nicht geladen werden.");
                return;
            }

            foreach (var assetName in bundle.GetAllAssetNames())
            {
                var sprite = bundle.LoadAsset<Sprite>(assetName);
                if (sprite != null)
                {
                    var key = PathToKey(assetName);
                    // If two assets share a key, the later one overwrites the earlier. The bare-id
                    // alias below is only added when that slot is empty, so an asset actually
                    // named with the bare id always keeps that slot, whatever the load order.
                    _sprites[key] = sprite;
                    // Also register the bare id when the key carries a ring prefix.
                    if (Core.TalentIds.TryStripRing(key, out var bare) && !_sprites.ContainsKey(bare))
                        _sprites[bare] = sprite;
                }
            }

            // Unload(false) releases the bundle but keeps the sprites already loaded from it
            // alive.
            bundle.Unload(false);
        }

        private static string PathToKey(string assetPath)
        {
            // The path is lowercased before the root prefix is tested. Example:
            // "Assets/TalentTreeIcons/Baked/warcaller/lifeline.png" becomes "warcaller/lifeline".
            var path = assetPath.ToLowerInvariant();
            if (path.StartsWith(BundleRoot))
                path = path.Substring(BundleRoot.Length);

            var dotIndex = path.LastIndexOf('.');
            if (dotIndex >= 0)
                path = path.Substring(0, dotIndex);

            return path;
        }
    }
}
