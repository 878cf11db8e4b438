using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Width of a string at a Text element's font, size and style, in canvas units.
    /// </summary>
    internal static class TextMeasure
    {
        /// <summary>
        /// Zero extents leave the width unconstrained. Dividing by pixelsPerUnit converts generator
        /// pixels to canvas units.
        /// </summary>
        public static float Width(Text text, string content) =>
            text.cachedTextGeneratorForLayout.GetPreferredWidth(content, text.GetGenerationSettings(Vector2.zero)) / text.pixelsPerUnit;
    }
}
