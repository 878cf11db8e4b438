/*
 * TalentKey joins a BepInEx keyboard entry and a controller binding, and either device can trigger
 * the key. KeyBindings.Register creates four such keys in the "Keybinds" section, and each one
 * uses its field name as its config name. ForTalent maps a talent ID to one of these keys, so
 * Register must run first or every result is null. Format turns a KeyCode into display text for
 * prompts.
 */
using BepInEx.Configuration;
using UI;
using UnityEngine;

namespace Integration;

/// <summary>A rebindable key for a loose interaction (one not bound to a hotbar skill),
/// paired with a controller button binding.</summary>
internal sealed class TalentKey
{
    public readonly ConfigEntry<KeyCode> Keyboard;
    public readonly ControllerBinding Controller;

    public TalentKey(ConfigEntry<KeyCode> keyboard, ControllerBinding controller)
    {
        Keyboard = keyboard;
        Controller = controller;
    }

    /// <summary>
    /// Down and Held are each true when the keyboard key or the controller binding reports the
    /// press.
    /// </summary>
    public bool Down() => ZInput.GetKeyDown(Keyboard.Value, true) || Controller.Down();
    public bool Held() => ZInput.GetKey(Keyboard.Value, true) || Controller.Held();
    /// <summary>
    /// Only the controller binding is consumed; the keyboard path has no consume step here.
    /// </summary>
    public void Consume() => Controller.Consume();
    public string GamepadGlyphs() => Controller.Glyphs();
}

/// <summary>The talent tree's rebindable keys, each with a controller button binding.</summary>
internal static class KeyBindings
{
    private const string Section = "Keybinds";

    public static TalentKey HunterHawkEyeToggle;
    public static TalentKey HunterExplosiveShotToggle;
    public static TalentKey BulwarkWardenActivate;
    public static TalentKey HunterQuickshotRelease;

    /// <summary>
    /// By default two keys share Q, and two share the HideWeapon button, with withBlock set to true
    /// for that pair.
    /// </summary>
    public static void Register(ConfigFile config)
    {
        HunterHawkEyeToggle = Bind(config, nameof(HunterHawkEyeToggle), KeyCode.Q,
            "toggles Hunter's Hawk Eye zoom while wielding a bow or crossbow",
            ControllerButton.SecondaryAttack, withBlock: false);
        HunterExplosiveShotToggle = Bind(config, nameof(HunterExplosiveShotToggle), KeyCode.G,
            "toggles whether Hunter's Explosive Shot consumes a bomb per shot",
            ControllerButton.HideWeapon, withBlock: true);
        BulwarkWardenActivate = Bind(config, nameof(BulwarkWardenActivate), KeyCode.Q,
            "activates Bulwark's Warden taunt while blocking with a tower shield",
            ControllerButton.HideWeapon, withBlock: true);
        HunterQuickshotRelease = Bind(config, nameof(HunterQuickshotRelease), KeyCode.LeftShift,
            "is held so that Hunter's Quickshot releases fully drawn bow shots automatically",
            ControllerButton.Run, withBlock: false);
    }

    /// <summary>
    /// The same name and description text go to both bindings; for example, the description
    /// "toggles X" becomes the keyboard description "Key that toggles X."
    /// </summary>
    private static TalentKey Bind(ConfigFile config, string name, KeyCode key,
        string does, ControllerButton button, bool withBlock)
    {
        ConfigEntry<KeyCode> keyboard = config.Bind(Section, name, key,
            $"Key that {does}.");
        ControllerBinding controller = ControllerBinding.Bind(config, Section, name,
            does, button, withBlock);
        return new TalentKey(keyboard, controller);
    }

    public static TalentKey ForTalent(string talentId)
    {
        // Unknown IDs, including null, fall to the discard arm and return null, so callers must
        // check the result.
        return talentId switch
        {
            "hunter.hawk_eye" => HunterHawkEyeToggle,
            "hunter.explosive_shot" => HunterExplosiveShotToggle,
            "bulwark.warden" => BulwarkWardenActivate,
            "hunter.quickshot" => HunterQuickshotRelease,
            _ => null
        };
    }

    /// <summary>A key's display name — modifier keys get their sided names.</summary>
    public static string Format(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.LeftShift: return "Left Shift";
            case KeyCode.RightShift: return "Right Shift";
            case KeyCode.LeftControl: return "Left Ctrl";
            case KeyCode.RightControl: return "Right Ctrl";
            case KeyCode.LeftAlt: return "Left Alt";
            case KeyCode.RightAlt: return "Right Alt";
            case KeyCode.Space: return "Space";
            // Mouse buttons are shown one-based, so Mouse0 displays as "Mouse 1".
            case KeyCode.Mouse0: return "Mouse 1";
            case KeyCode.Mouse1: return "Mouse 2";
            case KeyCode.Mouse2: return "Mouse 3";
        }
        string text = key.ToString();
        // Only six-character names such as Alpha7 match, so number-row keys show as their digit
        // ("7"), while other keys, such as Keypad7, keep their enum names.
        if (text.StartsWith("Alpha") && text.Length == 6) return text.Substring(5);
        return text;
    }
}
