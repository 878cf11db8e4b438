/*
 * Binds each activatable talent's keyboard key in the "Keybinds" config section, pairs it with a
 * controller binding, and keeps each pair as a TalentKey in a static field. Register must run
 * before the fields or ForTalent return anything other than null. ForTalent maps talent ids to
 * those fields, and Format turns a KeyCode into a display label.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;

namespace Integration
{
    // Every configurable activation key in the mod: a keyboard key in the config
    // plus a controller binding for the same action.
    internal static class KeyBindings
    {
        private const string Section = "Keybinds";

        public static TalentKey HunterHawkEyeToggle;
        public static TalentKey HunterExplosiveShotToggle;
        public static TalentKey BulwarkWardenActivate;
        public static TalentKey HunterQuickshotRelease;
        public static TalentKey ValkyrieEvasionToggle;
        public static TalentKey CultistBlink;

        public static void Register(ConfigFile config)
        {
            // The keyboard defaults repeat: Q for Hawk Eye and Warden, and Left Shift for
            // Quickshot and Blink. Their descriptions tie each to a different situation (bow
            // versus blocking).
            HunterHawkEyeToggle = Bind(config, "HunterHawkEyeToggle", KeyCode.Q,
                "toggles Hunter's Hawk Eye zoom while wielding a bow or crossbow", UI.ControllerButton.SecondaryAttack, false);
            HunterExplosiveShotToggle = Bind(config, "HunterExplosiveShotToggle", KeyCode.G,
                "toggles whether Hunter's Explosive Shot consumes a bomb per shot", UI.ControllerButton.HideWeapon, true);
            BulwarkWardenActivate = Bind(config, "BulwarkWardenActivate", KeyCode.Q,
                "activates Bulwark's Warden taunt while blocking with a tower shield or a sledge", UI.ControllerButton.HideWeapon, true);
            HunterQuickshotRelease = Bind(config, "HunterQuickshotRelease", KeyCode.LeftShift,
                "is held so that Hunter's Quickshot releases fully drawn bow shots automatically", UI.ControllerButton.Run, false);
            ValkyrieEvasionToggle = Bind(config, "ValkyrieEvasionToggle", KeyCode.H,
                "toggles whether Valkyrie's Evasion sets off a bomb with every dodge", UI.ControllerButton.HideWeapon, true);
            CultistBlink = Bind(config, "CultistBlink", KeyCode.LeftShift,
                "blinks while blocking (Cultist's Blink)", UI.ControllerButton.Run, true);
        }

        /// <summary>
        /// The config entry and the controller binding share the same section and name. The
        /// description becomes "Key that …", and withBlock is handed to the controller binding
        /// unchanged.
        /// </summary>
        private static TalentKey Bind(ConfigFile config, string name, KeyCode key, string does, UI.ControllerButton button, bool withBlock)
        {
            ConfigEntry<KeyCode> cfg = config.Bind(Section, name, key, $"Key that {does}.");
            return new TalentKey(cfg, UI.ControllerBinding.Bind(config, Section, name, does, button, withBlock));
        }

        // The key bound to a talent's activation, or null for talents without one.
        public static TalentKey ForTalent(string talentId) => talentId switch
        {
            "hunter.hawk_eye" => HunterHawkEyeToggle,
            "hunter.explosive_shot" => HunterExplosiveShotToggle,
            "bulwark.warden" => BulwarkWardenActivate,
            "hunter.quickshot" => HunterQuickshotRelease,
            "valkyrie.evasion" => ValkyrieEvasionToggle,
            "cultist.blink" => CultistBlink,
            _ => null,
        };

        /// <summary>
        /// Modifier keys and mouse buttons get friendly names, with mouse buttons counted from 1.
        /// Top-row digits drop their prefix, so Alpha1 becomes "1" ("Alpha" plus one digit is six
        /// characters). Any other key prints its enum name.
        /// </summary>
        public static string Format(KeyCode key) => key switch
        {
            KeyCode.LeftShift => "Left Shift",
            KeyCode.RightShift => "Right Shift",
            KeyCode.LeftControl => "Left Ctrl",
            KeyCode.RightControl => "Right Ctrl",
            KeyCode.LeftAlt => "Left Alt",
            KeyCode.RightAlt => "Right Alt",
            KeyCode.Space => "Space",
            KeyCode.Mouse0 => "Mouse 1",
            KeyCode.Mouse1 => "Mouse 2",
            KeyCode.Mouse2 => "Mouse 3",
            _ => key.ToString().StartsWith("Alpha") && key.ToString().Length == 6 ? key.ToString().Substring(5) : key.ToString(),
        };
    }
}
