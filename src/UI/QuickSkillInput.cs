using UnityEngine;

namespace UI
{
    /// <summary>
    /// Select-all (Shift) / Deselect-all (Ctrl) modifier state. Polled, not an event — the controllers
    /// check this when a node is clicked or hovered.
    /// </summary>
    internal static class QuickSkillInput
    {
        public static bool IsSelectAllHeld() => ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true);

        public static bool IsDeselectHeld() => ZInput.GetKey(KeyCode.LeftControl, true) || ZInput.GetKey(KeyCode.RightControl, true);

        /// <summary>
        /// Either modifier holds back hover previews. On a node click, Ctrl takes precedence over
        /// Shift.
        /// </summary>
        public static bool IsAnyHeld() => IsSelectAllHeld() || IsDeselectHeld();
    }
}
