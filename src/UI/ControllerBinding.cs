using BepInEx.Configuration;
using UnityEngine;

namespace UI
{
    // One configurable gamepad button, optionally with the in-game block
    // button held down together with it so that the gesture cannot be triggered
    // by mistake.
    internal sealed class ControllerBinding
    {
        /// <summary>
        /// Values are read on every call, so a changed setting applies without binding again.
        /// </summary>
        public readonly ConfigEntry<ControllerButton> Button;
        public readonly ConfigEntry<bool> WithBlock;

        private ControllerBinding(ConfigEntry<ControllerButton> button, ConfigEntry<bool> withBlock)
        {
            Button = button;
            WithBlock = withBlock;
        }

        // `does` completes "Controller button that " in the description (no final dot).
        public static ControllerBinding Bind(ConfigFile config, string section, string name, string does,
            ControllerButton button, bool withBlock)
        {
            // Keys are name + "Controller" and name + "ControllerWithBlock" in the given section.
            // Changing name changes the keys, so previously saved values are no longer read.
            return new ControllerBinding(
                config.Bind(section, name + "Controller", button,
                    "Controller button that " + does + ". " +
                    "HideWeapon, SecondaryAttack and Run are Valheim's own actions and " +
                    "follow the controller layout chosen in the game's settings; " +
                    "the others are fixed buttons, which may also do something else in the game. " +
                    "None: no controller button."),
                config.Bind(section, name + "ControllerWithBlock", withBlock,
                    "Whether the block button has to be held together with the controller button above " +
                    "(the button Valheim uses for its own controller combinations)."));
        }

        // ZInput action name. Null if there is no button.
        public string ZInputName
        {
            get
            {
                // None and any value not listed map to null. Down and Held then return false,
                // Consume does nothing and Glyphs returns an empty string.
                switch (Button.Value)
                {
                    case ControllerButton.HideWeapon: return "JoyHide";
                    case ControllerButton.SecondaryAttack: return "JoySecondaryAttack";
                    case ControllerButton.Run: return "JoyRun";
                    case ControllerButton.A: return "JoyButtonA";
                    case ControllerButton.B: return "JoyButtonB";
                    case ControllerButton.X: return "JoyButtonX";
                    case ControllerButton.Y: return "JoyButtonY";
                    case ControllerButton.LeftBumper: return "JoyLBumper";
                    case ControllerButton.RightBumper: return "JoyRBumper";
                    case ControllerButton.LeftTrigger: return "JoyLTrigger";
                    case ControllerButton.RightTrigger: return "JoyRTrigger";
                    case ControllerButton.LeftStickPress: return "JoyLStick";
                    case ControllerButton.RightStickPress: return "JoyRStick";
                    case ControllerButton.DPadUp: return "JoyDPadUp";
                    case ControllerButton.DPadDown: return "JoyDPadDown";
                    case ControllerButton.DPadLeft: return "JoyDPadLeft";
                    case ControllerButton.DPadRight: return "JoyDPadRight";
                    case ControllerButton.Select: return "JoyBack";
                    default: return null;
                }
            }
        }

        // Button press in this frame (with the block modifier held, if required).
        public bool Down()
        {
            // Ready is checked first, so ZInput is never queried with a null name.
            return Ready() && ZInput.GetButtonDown(ZInputName);
        }

        // Button held (with the block modifier held, if required).
        public bool Held()
        {
            return Ready() && ZInput.GetButton(ZInputName);
        }

        // Consumes this frame's press of the button when the block modifier is used.
        public void Consume()
        {
            string name = ZInputName;
            // Clears the press only for block combinations and only in the frame it went down, so
            // later readers of this button see no press in this frame.
            if (WithBlock.Value && name != null && ZInput.GetButtonDown(name)) ZInput.ResetButtonStatus(name);
        }

        // Glyphs for the UI hints: "JoyAltKeys + JoyRun" if a block modifier is used, "JoyRun" otherwise.
        public string Glyphs()
        {
            string name = ZInputName;
            if (name == null) return string.Empty;
            return WithBlock.Value ? GamepadHints.Glyphs(" + ", "JoyAltKeys", name) : GamepadHints.Glyph(name);
        }

        private bool Ready()
        {
            // Input counts only while the gamepad is active; with WithBlock, the block button
            // "JoyAltKeys" must be held at the same time.
            return ZInputName != null && ZInput.IsGamepadActive() && (!WithBlock.Value || ZInput.GetButton("JoyAltKeys"));
        }
    }
}
