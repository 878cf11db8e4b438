namespace UI;
using UnityEngine;

/// <summary>
///     Stateless check of which talent-stage modifier keys are currently held:
///     Left/Right Shift = stage all, Left/Right Ctrl = unstage all.
/// </summary>
internal static class QuickSkillInput
{
    /// <summary>Left or right Shift — stage all.</summary>
    public static bool IsSelectAllHeld()
    {
        // The extra true argument is passed the same way for every modifier key in this class.
        return ZInput.GetKey(KeyCode.LeftShift, true) ||
               ZInput.GetKey(KeyCode.RightShift, true);
    }

    /// <summary>Left or right Ctrl — unstage all.</summary>
    public static bool IsDeselectHeld()
    {
        return ZInput.GetKey(KeyCode.LeftControl, true) ||
               ZInput.GetKey(KeyCode.RightControl, true);
    }

    /// <summary>True if any modifier is currently held — used to suppress the delayed hover preview.</summary>
    public static bool IsAnyHeld()
    {
        return IsSelectAllHeld() || IsDeselectHeld();
    }
}
