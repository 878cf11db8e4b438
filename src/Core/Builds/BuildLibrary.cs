using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Core.Builds
{
    /// <summary>
    /// The saved builds, kept as one JSON file and written on every change.
    /// </summary>
    public sealed class BuildLibrary
    {
        private readonly string _path;
        private readonly List<SavedBuild> _builds = new List<SavedBuild>();

        public BuildLibrary(string filePath)
        {
            _path = filePath;
        }

        /// <summary>In saved order; entries are told apart by reference.</summary>
        public IReadOnlyList<SavedBuild> Builds => _builds;

        /// <summary>Raised after Load, Add, Remove and Rename.</summary>
        public event Action Changed;

        /// <summary>Reads the file. With no file there are no builds yet; an unreadable one gives none and a warning.</summary>
        public void Load()
        {
            _builds.Clear();
            try
            {
                if (File.Exists(_path))
                {
                    List<SavedBuild> loaded = JsonConvert.DeserializeObject<List<SavedBuild>>(File.ReadAllText(_path));
                    if (loaded != null) _builds.AddRange(loaded.FindAll(b => b != null));
                }
            }
            catch (Exception e)
            {
                TalentTree.Plugin.Log?.LogWarning($"Failed to load saved builds from {_path}: {e.Message}");
            }
            Changed?.Invoke();
        }

        public SavedBuild Add(string name, string code)
        {
            var build = new SavedBuild { Name = name, Code = code };
            _builds.Add(build);
            SaveAndTell();
            return build;
        }

        public void Remove(SavedBuild build)
        {
            if (_builds.Remove(build)) SaveAndTell();
        }

        public void Rename(SavedBuild build, string newName)
        {
            if (build == null) return;
            build.Name = newName;
            SaveAndTell();
        }

        private void SaveAndTell()
        {
            try
            {
                string folder = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                File.WriteAllText(_path, JsonConvert.SerializeObject(_builds, Formatting.Indented));
            }
            catch (Exception e)
            {
                TalentTree.Plugin.Log?.LogWarning($"Failed to save builds to {_path}: {e.Message}");
            }
            Changed?.Invoke();
        }
    }

    /// <summary>Where the builds file lives: beside the plug-in's config file, one per machine.</summary>
    public static class BuildLibraryLocation
    {
        public static string FilePath => Path.Combine(BepInEx.Paths.ConfigPath, TalentTree.Plugin.PluginGuid + ".builds.json");
    }
}
