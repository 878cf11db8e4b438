// Stand-in for M2Core (the author's shared library): game content (prefabs, status effects, the
// game-data events), embedded asset bundles, asset lookup and version helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using M2Core.Content;
using UnityEngine;

namespace M2Core.Content
{
    public static class GameData
    {
        /// <summary>Raised after each ObjectDB.Awake, once registered status effects are in it.</summary>
        public static event Action ObjectDbReady;
        /// <summary>Raised after each ZNetScene.Awake, once registered prefabs are in it.</summary>
        public static event Action VanillaPrefabsReady;

        static GameData() => Hooks.Ensure();

        internal static void RaiseObjectDbReady() => ObjectDbReady?.Invoke();
        internal static void RaiseVanillaPrefabsReady() => VanillaPrefabsReady?.Invoke();
    }

    public static class Prefabs
    {
        private static readonly List<GameObject> Registered = new List<GameObject>();
        private static GameObject _templates;

        static Prefabs() => Hooks.Ensure();

        /// <summary>The game's prefab of that name, else a registered one; null when there is none.</summary>
        public static GameObject Find(string name)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            return prefab != null ? prefab : Registered.LastOrDefault(p => p != null && p.name == name);
        }

        /// <summary>A copy of the prefab, named as given, kept under an inactive holder so it stays a template.</summary>
        public static GameObject Clone(GameObject prefab, string name)
        {
            if (_templates == null)
            {
                _templates = new GameObject("M2Core_Templates");
                _templates.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_templates);
            }
            GameObject clone = UnityEngine.Object.Instantiate(prefab, _templates.transform);
            clone.name = name;
            return clone;
        }

        /// <summary>Adds the prefab to the game's prefabs now, if they exist, and on every ZNetScene.Awake.</summary>
        public static void Register(GameObject prefab)
        {
            if (!Registered.Contains(prefab)) Registered.Add(prefab);
            if (ZNetScene.instance != null) AddTo(ZNetScene.instance);
        }

        internal static void AddTo(ZNetScene scene)
        {
            foreach (GameObject prefab in Registered)
                if (prefab != null && !scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
        }
    }

    public static class ObjectDbContent
    {
        private static readonly List<StatusEffect> StatusEffects = new List<StatusEffect>();

        static ObjectDbContent() => Hooks.Ensure();

        /// <summary>Adds the status effect to ObjectDB now, if it exists, and on every ObjectDB.Awake and CopyOtherDB.</summary>
        public static void AddStatusEffect(StatusEffect statusEffect)
        {
            if (!StatusEffects.Contains(statusEffect)) StatusEffects.Add(statusEffect);
            if (ObjectDB.instance != null) AddTo(ObjectDB.instance);
        }

        internal static void AddTo(ObjectDB db)
        {
            foreach (StatusEffect statusEffect in StatusEffects)
                if (statusEffect != null && !db.m_StatusEffects.Contains(statusEffect)) db.m_StatusEffects.Add(statusEffect);
        }
    }
}

namespace M2Core.Assets
{
    public static class EmbeddedResources
    {
        internal static readonly List<AssetBundle> Loaded = new List<AssetBundle>();

        /// <summary>The asset bundle embedded in the assembly under a resource name ending with name; null when absent.</summary>
        public static AssetBundle LoadBundle(Assembly assembly, string name)
        {
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(name, StringComparison.Ordinal));
            if (resource == null) return null;
            using Stream stream = assembly.GetManifestResourceStream(resource);
            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            AssetBundle bundle = AssetBundle.LoadFromMemory(bytes.ToArray());
            if (bundle != null) Loaded.Add(bundle);
            return bundle;
        }
    }

    public static class AssetLookup
    {
        /// <summary>An asset by name: a game or registered prefab, else an asset of a loaded bundle; null when absent.</summary>
        public static T Find<T>(string name) where T : UnityEngine.Object
        {
            if (typeof(T) == typeof(GameObject) && Prefabs.Find(name) is T prefab) return prefab;
            foreach (AssetBundle bundle in EmbeddedResources.Loaded)
            {
                T asset = bundle != null ? bundle.LoadAsset<T>(name) : null;
                if (asset != null) return asset;
            }
            return null;
        }
    }
}

namespace M2Core.Config
{
    public static class ModVersion
    {
        /// <summary>The lowest version of the same major and minor: "3.1.4" gives "3.1.0".</summary>
        public static string SameMinorMinimum(string version)
        {
            var parsed = new Version(version);
            return $"{parsed.Major}.{parsed.Minor}.0";
        }
    }
}
