/*
 * Wraps Jotunn localization so the mod's UI text resolves in the player's language. Register
 * fetches a CustomLocalization, routes the shared talent label translator through T, and loads
 * built-in tables for four languages. It re-adds those tables and raises LocalizationUpdated
 * whenever Jotunn adds a localization or the game language changes. T turns a key into a "$" token
 * and tries the custom localization first, then Jotunn's manager, then the game's Localization,
 * and finally returns the input unchanged. Format and TranslateSmart build on T.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;
using Logger = Jotunn.Logger;

namespace Integration
{
    public static class JotunnLocalization
    {
        /// <summary>
        /// Set by Register; while it is null, T uses the global lookups instead.
        /// </summary>
        private static CustomLocalization _localization;

        /// <summary>
        /// Raised only after the built-in tables have been re-added, so handlers that redraw text
        /// already see the refreshed entries.
        /// </summary>
        public static event Action LocalizationUpdated;

        public static void Register()
        {
            try
            {
                _localization = Jotunn.Managers.LocalizationManager.Instance.GetLocalization();

                // Route shared UI label lookups through this layer so tooltips translate.
                Talents.Shared.TalentStatLabels.Translate = s => T(s);

                // The tables are added once now and again on each event below, before listeners
                // are notified.
                AddBuiltInTranslations(_localization);
                Jotunn.Managers.LocalizationManager.OnLocalizationAdded += () =>
                {
                    AddBuiltInTranslations(_localization);
                    LocalizationUpdated?.Invoke();
                };
                Localization.OnLanguageChange += () =>
                {
                    AddBuiltInTranslations(_localization);
                    LocalizationUpdated?.Invoke();
                };
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed, and T keeps working through its fallbacks.
                Logger.LogWarning($"Localization registration failed: {e}");
            }
        }


        /// <summary>
        /// Null or whitespace gives an empty string; "tt_ui_yes" and "$tt_ui_yes" both become the
        /// token "$tt_ui_yes".
        /// </summary>
        public static string T(string keyOrToken)
        {
            if (string.IsNullOrWhiteSpace(keyOrToken))
                return string.Empty;

            var token = keyOrToken.StartsWith("$") ? keyOrToken : "$" + keyOrToken;

            // Once _localization is set, the later lookups are never reached, so its TryTranslate
            // result is final even for unknown tokens.
            if (_localization != null)
                return _localization.TryTranslate(token);

            if (Jotunn.Managers.LocalizationManager.Instance != null)
                return Jotunn.Managers.LocalizationManager.Instance.TryTranslate(token);

            if (Localization.instance != null)
                return Localization.instance.Localize(token);

            // The raw input comes back without an added "$" only when no localization source
            // exists.
            return keyOrToken;
        }

        /// <summary>
        /// Example: "tt_ui_apply_confirm_text" with (3, 5) yields "Apply 3 point(s) to your
        /// talents?\nYou currently have 5 available." with the English table.
        /// </summary>
        public static string Format(string keyOrToken, params object[] args)
        {
            var template = T(keyOrToken);
            try
            {
                return string.Format(template, args);
            }
            catch
            {
                // If the template has more placeholders than args (such as "{1}" with one arg), or
                // is malformed, string.Format throws and the translated template is returned
                // unformatted.
                return template;
            }
        }

        /// <summary>
        /// Plain text is returned as is. Text with "$" is localized as a whole. Key-shaped text
        /// goes through T: "tt_ui_apply" is translated, while "Apply now" is returned unchanged.
        /// </summary>
        public static string TranslateSmart(string maybeKeyOrText)
        {
            if (string.IsNullOrWhiteSpace(maybeKeyOrText)) return string.Empty;

            // Text containing "$" is treated as holding tokens and localized as a whole, so tokens
            // inside a sentence resolve; without the game's localization it is passed to T.
            if (maybeKeyOrText.Contains("$"))
                return Localization.instance != null
                    ? Localization.instance.Localize(maybeKeyOrText)
                    : T(maybeKeyOrText);

            if (LooksLikeKey(maybeKeyOrText))
                return T(maybeKeyOrText);

            return maybeKeyOrText;
        }

        /// <summary>
        /// Adds all four tables from JotunnLocalizationData; a null loc does nothing.
        /// </summary>
        private static void AddBuiltInTranslations(CustomLocalization loc)
        {
            if (loc == null) return;

            loc.AddTranslation("English", JotunnLocalizationData.English);
            loc.AddTranslation("German", JotunnLocalizationData.German);
            loc.AddTranslation("Russian", JotunnLocalizationData.Russian);
            loc.AddTranslation("Chinese", JotunnLocalizationData.Chinese);
        }

        /// <summary>
        /// English and German tables with the same keys; tt_ui_apply_confirm_text expects two
        /// Format args, the points to apply ({0}) and the points available ({1}).
        /// </summary>
        private static void AddFallbackTranslations(CustomLocalization loc)
        {
            if (loc == null) return;

            var en = new Dictionary<string, string>
            {
                ["tt_ui_talents_title"] = "Talents",
                ["tt_ui_reset"] = "Reset",
                ["tt_ui_reset_confirm"] = "Reset?",
                ["tt_ui_search_placeholder"] = "Search…",
                ["tt_ui_unlock"] = "Unlock",
                ["tt_ui_tooltip_key_label"] = "Key",
                ["tt_ui_tooltip_duration_label"] = "Duration",
                ["tt_ui_tooltip_cooldown_label"] = "Cooldown",
                ["tt_ui_tooltip_amplified_label"] = "Amplified stats",
                ["tt_ui_tooltip_amplified_bonus_prefix"] = "Bonus",
                ["tt_ui_apply"] = "Apply",
                ["tt_ui_reset_draft"] = "Reset",
                ["tt_ui_stage"] = "Select",
                ["tt_ui_deselect"] = "Deselect",
                ["tt_ui_yes"] = "Yes",
                ["tt_ui_no"] = "No",
                ["tt_ui_apply_confirm_text"] = "Apply {0} point(s) to your talents?\nYou currently have {1} available.",
                ["tt_ui_keyhint_show_talent"] = "Show talent",
                ["tt_ui_keyhint_all_ranks"] = "All ranks",
                ["tt_ui_keyhint_deselect_all"] = "Deselect all",
                ["tt_ui_keyhint_zoom"] = "Zoom",
                ["tt_ui_keyhint_wheel_key"] = "Wheel",
            };
           loc.AddTranslation("English", en);

            var de = new Dictionary<string, string>
            {
                ["tt_ui_talents_title"] = "Talente",
                ["tt_ui_reset"] = "Zurücksetzen",
                ["tt_ui_reset_confirm"] = "Zurücksetzen?",
                ["tt_ui_search_placeholder"] = "Suchen…",
                ["tt_ui_unlock"] = "Freischalten",
                ["tt_ui_tooltip_key_label"] = "Taste",
                ["tt_ui_tooltip_duration_label"] = "Dauer",
                ["tt_ui_tooltip_cooldown_label"] = "Abklingzeit",
                ["tt_ui_tooltip_amplified_label"] = "Verstärkte Werte",
                ["tt_ui_tooltip_amplified_bonus_prefix"] = "Bonus",
                ["tt_ui_apply"] = "Übernehmen",
                ["tt_ui_reset_draft"] = "Zurücksetzen",
                ["tt_ui_stage"] = "Auswählen",
                ["tt_ui_deselect"] = "Abwählen",
                ["tt_ui_yes"] = "Ja",
                ["tt_ui_no"] = "Nein",
                ["tt_ui_apply_confirm_text"] = "{0} Punkt(e) auf deine Talente anwenden?\nDu hast aktuell {1} verfügbar.",
                ["tt_ui_keyhint_show_talent"] = "Talent ansehen",
                ["tt_ui_keyhint_all_ranks"] = "Alle Ränge",
                ["tt_ui_keyhint_deselect_all"] = "Alles abwählen",
                ["tt_ui_keyhint_zoom"] = "Zoom",
                ["tt_ui_keyhint_wheel_key"] = "Rad",
            };
            loc.AddTranslation("German", de);
        }

        /// <summary>
        /// "Reset" is not a key because it has no '_' or '.'; "ui.reset" is a key; "tt_ui x" is
        /// not, because it contains whitespace.
        /// </summary>
        private static bool LooksLikeKey(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;

            for (var i = 0; i < s.Length; i++)
            {
                if (char.IsWhiteSpace(s[i])) return false;
            }

            return s.Contains("_") || s.Contains(".");
        }

        /// <summary>
        /// Loads every .json file under Translations/&lt;language&gt;/ beside the plugin assembly,
        /// including subfolders, and uses the folder name as the language.
        /// </summary>
        private static void LoadSideBySideJsonTranslations(CustomLocalization loc)
        {
            if (loc == null) return;

            var pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(pluginDir)) return;

            var translationsRoot = Path.Combine(pluginDir, "Translations");
            if (!Directory.Exists(translationsRoot))
            {
                return;
            }

            foreach (var langDir in Directory.GetDirectories(translationsRoot))
            {
                var lang = Path.GetFileName(langDir);
                if (string.IsNullOrEmpty(lang)) continue;

                foreach (var file in Directory.GetFiles(langDir, "*.json", SearchOption.AllDirectories))
                {
                    try
                    {
                        var json = File.ReadAllText(file);
                        loc.AddJsonFile(lang, json);
                    }
                    catch (Exception e)
                    {
                        // A file that fails to read or parse is logged and skipped, and loading
                        // continues with the next file.
                        Logger.LogWarning($"Failed loading translation file '{file}': {e}");
                    }
                }
            }
        }
    }

    
}
