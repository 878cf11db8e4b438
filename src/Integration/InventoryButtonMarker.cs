/*
 * Adds a small, initially hidden dot under a button's top-right corner and returns it, leaving the
 * caller to show or hide it through SetActive. The dot's sprite is a circle drawn pixel by pixel
 * on first use and cached in a static field, so every marker shares one texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Integration
{
    /// <summary>
    /// Small round notification dot placed in a button's top-right corner, drawn into a texture
    /// once and shared. The dot starts hidden.
    /// </summary>
    internal static class InventoryButtonMarker
    {
        private const string MarkerName = "TalentTree_Marker";
        private const int TextureSize = 32;
        private static readonly Color Fill = new Color(1f, 0.64f, 0.25f, 1f);
        private static readonly Color Rim = new Color(0.16f, 0.1f, 0.05f, 1f);
        private static Sprite _sprite;

        public static GameObject Attach(Transform button)
        {
            var marker = new GameObject(MarkerName, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)marker.transform;
            rect.SetParent(button, false);
            // Setting both anchors to (1,1) pins the dot to the parent's top-right corner,
            // whatever size the button has.
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // With a centred pivot, the 14 px dot's centre sits 14 px in from each edge, so the
            // dot spans 7 to 21 px inside the corner.
            rect.anchoredPosition = new Vector2(-14f, -14f);
            rect.sizeDelta = new Vector2(14f, 14f);

            var image = marker.GetComponent<Image>();
            image.sprite = GetSprite();
            // Turning off raycasting lets clicks pass through the dot to the button underneath.
            image.raycastTarget = false;

            marker.SetActive(false);
            return marker;
        }

        // Filled circle with a darker rim and an anti-aliased edge.
        private static Sprite GetSprite()
        {
            // The sprite is drawn once and reused by every later Attach call.
            if (_sprite != null) return _sprite;

            var tex = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            // Using 15.5 puts the centre between pixels 15 and 16, which is the exact middle of
            // the 0–31 grid.
            const float center = 15.5f;
            const float radius = 15.5f;
            float innerRadius = radius - 3f;
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // The colour blends from fill to rim around innerRadius 12.5. At distance 12
                    // or less the pixel is pure fill, at 13 or more it is pure rim, and at 12.5 it
                    // is an even mix.
                    var color = Color.Lerp(Fill, Rim, Mathf.Clamp01(dist - innerRadius + 0.5f));
                    // Alpha fades the outer edge over one pixel: distance 15 gives 1, 15.5 gives
                    // 0.5 and 16 gives 0, which smooths the edge.
                    color.a = Mathf.Clamp01(radius - dist + 0.5f);
                    tex.SetPixel(x, y, color);
                }
            }
            // Apply uploads the pixels set above; until then they are not shown.
            tex.Apply();

            // The pivot is at the centre so the sprite matches the RectTransform's centred pivot.
            _sprite = Sprite.Create(tex, new Rect(0f, 0f, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
            return _sprite;
        }
    }
}
