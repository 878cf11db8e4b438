namespace UI
{
    // XInput button enum for keybind capture, based on Valheim's ZInput.GetButtonDown.
    internal enum ControllerButton
    {
        /// <summary>
        /// None means no button is bound.
        /// </summary>
        None,
        /// <summary>
        /// The first entries are game actions; the rest are physical pad buttons.
        /// </summary>
        HideWeapon,
        SecondaryAttack,
        Run,
        /// <summary>
        /// Face buttons.
        /// </summary>
        A, B, X, Y,
        LeftBumper, RightBumper, LeftTrigger, RightTrigger,
        LeftStickPress, RightStickPress,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        /// <summary>
        /// Select button.
        /// </summary>
        Select
    }
}
