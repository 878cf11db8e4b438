/*
 * Shows a "+N%" readout as in-world text beside a hit position, using the Bonus text type so
 * DamageTextBonusStylePatch can restyle it. The label is pushed along the camera's right axis, and
 * farther for distant points, so it does not sit on the ordinary damage number.
 */
using UnityEngine;

namespace Talents.Shared
{
    public static class DamageTextHelper
    {
        private const float BaseOffset = 0.35f;
        private const float ReferenceDistance = 5f;

        public static void ShowBonusPercent(Vector3 position, float multiplier)
        {
            if (DamageText.instance == null) return;

            // Example: a multiplier of 1.25 gives 25. A multiplier of 1 or less gives 0 or below
            // and shows nothing.
            int bonusPercent = Mathf.RoundToInt((multiplier - 1f) * 100f);
            if (bonusPercent <= 0) return;

            var cam = Camera.main;
            Vector3 offset;
            if (cam != null)
            {
                float distance = Vector3.Distance(cam.transform.position, position);
                // The offset grows with the square root of distance. At 20 units it is 0.35 *
                // sqrt(4) = 0.7, and at 5 units it stays 0.35.
                float scaledOffset = BaseOffset * Mathf.Sqrt(distance / ReferenceDistance);
                offset = cam.transform.right * scaledOffset;
            }
            else
            {
                offset = Vector3.right * BaseOffset;
            }

            DamageText.instance.ShowText(
                DamageText.TextType.Bonus,
                position + offset,
                $"+{bonusPercent}%");
        }
    }
}
