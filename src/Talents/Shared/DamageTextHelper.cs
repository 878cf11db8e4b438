using UnityEngine;

namespace Talents.Shared;

// Floating "+N%" text beside a hit, showing the bonus a talent added.
public static class DamageTextHelper
{
    // Base right offset. Scaled up at distance below so the label keeps enough lateral
    // separation from the hit's own number to not read as one run-together string at range.
    private const float BaseOffset = 0.35f;
    private const float ReferenceDistance = 5f;

    public static void ShowBonusPercent(Vector3 position, float multiplier)
    {
        if (DamageText.instance == null) return;

        // Example: 1.25 shows "+25%". Anything that rounds to 0 or below shows nothing.
        var percent = Mathf.RoundToInt((multiplier - 1f) * 100f);
        if (percent <= 0) return;

        var camera = Camera.main;
        Vector3 offset;
        if (camera != null)
        {
            var distance = Vector3.Distance(camera.transform.position, position);
            // Grows with the square root of distance: exactly BaseOffset at 5 m, and 0.7 at 20 m.
            var push = BaseOffset * Mathf.Sqrt(distance / ReferenceDistance);
            // Along the camera's right, so the label sits beside the number on screen.
            offset = camera.transform.right * push;
        }
        else
        {
            // With no main camera, falls back to a fixed offset along world right.
            offset = Vector3.right * BaseOffset;
        }

        DamageText.instance.ShowText(DamageText.TextType.Bonus, position + offset, $"+{percent}%");
    }
}
