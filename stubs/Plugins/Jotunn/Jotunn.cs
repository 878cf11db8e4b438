// Stand-in for Jotunn (Jotunn.Logger, GUIManager's font and the localization manager): only what the
// built plug-in files call. Translations go straight into the game's Localization tables.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Jotunn.Entities;
using Newtonsoft.Json;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        private static readonly ManualLogSource Source = new ManualLogSource("Jotunn");

        public static void LogWarning(object data) => Source.LogWarning(data);
        public static void LogInfo(object data) => Source.LogInfo(data);
    }
}

namespace Jotunn.Managers
{
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();

        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        /// <summary>Raised when the game's tables are reloaded, which never happens here: they keep every added text.</summary>
        public static event Action OnLocalizationAdded;

        public CustomLocalization GetLocalization() => new CustomLocalization();

        public string TryTranslate(string token) => CustomLocalization.Translate(token);
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        public void AddTranslation(string language, Dictionary<string, string> words) =>
            Localization.instance.AddTranslations(language, words);

        /// <summary>A JSON object of key-to-text pairs for the language.</summary>
        public void AddJsonFile(string language, string json) =>
            AddTranslation(language, JsonConvert.DeserializeObject<Dictionary<string, string>>(json));

        public string TryTranslate(string token) => Translate(token);

        /// <summary>The text for "$key" in the game's language, else English; the token itself when there is none.</summary>
        internal static string Translate(string token) =>
            Localization.instance.TryTranslate(token.TrimStart('$'), out string text) ? text : token;
    }
}
