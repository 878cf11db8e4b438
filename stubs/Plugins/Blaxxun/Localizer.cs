// Stand-in for blaxxun's LocalizationManager source library (LocalizationManager.Localizer): loads the
// calling plug-in's own translation tables into the game's Localization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LocalizationManager
{
    public static class Localizer
    {
        /// <summary>
        /// Adds the calling plug-in's texts for the game's language, English where a text is missing,
        /// and again whenever the language changes. A plug-in keeps its texts as static
        /// Dictionary&lt;string, string&gt; fields named after each language ("English", "German", ...).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            AddTexts(plugin);
            Localization.OnLanguageChange += () => AddTexts(plugin);
        }

        private static void AddTexts(Assembly plugin)
        {
            Localization localization = Localization.instance;
            var texts = new Dictionary<string, string>(Table(plugin, "English"));
            foreach (var pair in Table(plugin, localization.GetSelectedLanguage())) texts[pair.Key] = pair.Value;
            foreach (var pair in texts) localization.AddWord(pair.Key, pair.Value);
        }

        /// <summary>Every static Dictionary&lt;string, string&gt; field of the assembly named after the language, merged.</summary>
        private static Dictionary<string, string> Table(Assembly plugin, string language)
        {
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var table = new Dictionary<string, string>();
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (FieldInfo field in types.Where(t => !t.ContainsGenericParameters).SelectMany(t => t.GetFields(statics)))
                if (field.Name == language && field.FieldType == typeof(Dictionary<string, string>) && field.GetValue(null) is Dictionary<string, string> words)
                    foreach (var pair in words) table[pair.Key] = pair.Value;
            return table;
        }
    }
}
