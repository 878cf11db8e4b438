using System;
using Talents.Shared;

namespace Integration;

/// <summary>
/// Looks up and formats talent tree strings.
/// </summary>
public static class TalentLocalization
{
    /// Fires when the game's language changes.
    public static event Action LocalizationUpdated;

    public static void Register()
    {
        try
        {
            // All three steps share one try. If Load throws, the Translate hook stays set but
            // language changes are never relayed.
            TalentStatLabels.Translate = T;
            LocalizationManager.Localizer.Load();

            Localization.OnLanguageChange += () =>
            {
                // The event is read when the language changes, so subscribers added after Register
                // are still notified.
                LocalizationUpdated?.Invoke();
            };
        }
        catch (Exception ex)
        {
            TalentTree.Plugin.Log.LogWarning($"Localization registration failed: {ex}");
        }
    }

    /// Plain lookup. Returns the key unchanged when no Localization instance exists.
    public static string T(string keyOrToken)
    {
        if (string.IsNullOrWhiteSpace(keyOrToken))
            return string.Empty;

        // "key" and "$key" resolve to the same token.
        var token = keyOrToken.StartsWith("$") ? keyOrToken : "$" + keyOrToken;

        // Without a Localization instance the input comes back as given, with no "$" added.
        return Localization.instance != null ? Localization.instance.Localize(token) : keyOrToken;
    }

    /// T, formatted with the string.Format pattern the descriptions are authored in.
    public static string Format(string keyOrToken, params object[] args)
    {
        var pattern = T(keyOrToken);
        // A pattern with literal braces, or too few args, throws inside Format and falls back to
        // the unformatted text.
        try { return string.Format(pattern, args); }
        catch { return pattern; } // A broken pattern renders in full rather than blanking the tooltip.
    }

    /// Resolves an unknown string that might be either key or already human text.
    public static string TranslateSmart(string maybeKeyOrText)
    {
        if (string.IsNullOrWhiteSpace(maybeKeyOrText))
            return string.Empty;

        // A "$" anywhere in the string sends it to lookup, not only a leading one: the text is
        // localized as a whole, so tokens inside a sentence resolve.
        if (maybeKeyOrText.Contains("$"))
            return Localization.instance != null ? Localization.instance.Localize(maybeKeyOrText) : maybeKeyOrText;

        if (LooksLikeKey(maybeKeyOrText))
            return T(maybeKeyOrText);

        return maybeKeyOrText; // The fallback.
    }

    /// A lookup key has no whitespace and contains an underscore or a dot.
    private static bool LooksLikeKey(string s)
    {
        if (string.IsNullOrEmpty(s))
            return false;

        for (var i = 0; i < s.Length; i++)
            if (char.IsWhiteSpace(s[i]))
                return false;

        // "tt_ui_label" and "v1.0" count as keys, while "Shield Slam" is shown as written.
        return s.Contains("_") || s.Contains(".");
    }
}
