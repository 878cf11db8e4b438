/*
 * Wraps one talent's keyboard config entry and controller binding. Down and Held are true when
 * either device reports the press, while Consume acts on the controller side only.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Integration
{
    // A talent's activation key: a keyboard key from the config plus its controller binding.
    internal sealed class TalentKey
    {
        public readonly ConfigEntry<KeyCode> Keyboard;
        public readonly UI.ControllerBinding Controller;

        public TalentKey(ConfigEntry<KeyCode> keyboard, UI.ControllerBinding controller)
        {
            Keyboard = keyboard;
            Controller = controller;
        }

        public bool Down() => ZInput.GetKeyDown(Keyboard.Value, true) || Controller.Down();

        public bool Held() => ZInput.GetKey(Keyboard.Value, true) || Controller.Held();

        public void Consume() => Controller.Consume();

        /// <summary>
        /// Checks the keyboard key, then reads the gamepad button's action directly through
        /// ZInput's button table. It returns false when no button name is bound, the gamepad is
        /// inactive or ZInput has no instance.
        /// </summary>
        public bool StillHeld()
        {
            if (ZInput.GetKey(Keyboard.Value, true)) return true;
            string buttonName = Controller.ZInputName;
            return buttonName != null && ZInput.IsGamepadActive() && ZInput.m_instance != null &&
                ZInput.m_instance.m_buttons.TryGetValue(buttonName, out ZInput.ButtonDef def) &&
                def.ButtonAction.IsPressed();
        }

        public string GamepadGlyphs() => Controller.Glyphs();
    }
}
