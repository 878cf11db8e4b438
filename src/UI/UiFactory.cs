/*
 * Builds the mod's uGUI pieces: white, circle, circle-mask and diamond sprites, RectTransform
 * placement helpers, and wrappers that make wood panels, text, buttons, number tokens and
 * full-screen layers. Each sprite is generated on its first request, stored in a static field and
 * returned to every later caller. Preset overloads hand the preset's anchors to the
 * explicit-anchor overload, then set the preset's pivot on the result through ApplyPivot, since
 * the explicit overloads take anchors but no pivot. The Presets table holds the shared anchor and
 * pivot values that all of these overloads and shortcuts read.
 */
using UnityEngine;
using UnityEngine.UI;

using M2Core.UI;

namespace UI
{
    internal static class UiFactory
    {
        /// <summary>
        /// Lazily filled sprite caches, one per shape, shared by every caller for the life of the
        /// process.
        /// </summary>
        private static Sprite _whiteSprite;
        private static Sprite _circleSprite;
        private static Sprite _circleMaskSprite;
        private static Sprite _diamondSprite;

        // ---------------------------------------------------------------
        // Sprites (generated once at runtime and cached).
        // ---------------------------------------------------------------

        public static Sprite GetWhiteSprite()
        {
            // Unity's overloaded null check also treats a destroyed sprite as null, so a sprite
            // destroyed elsewhere is rebuilt here rather than handed out dead.
            if (_whiteSprite != null) return _whiteSprite;

            // A single RGBA pixel without mipmaps; an Image tints it with its color, so one white
            // pixel serves for any flat fill.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            tex.SetPixel(0, 0, Color.white);
            // Uploads without mipmaps and marks the texture no longer readable, which frees the
            // CPU copy; SetPixel cannot be used on it after this.
            tex.Apply(false, true);

            // The rect covers the whole 1x1 texture with a centred pivot at 100 pixels per unit.
            _whiteSprite = Sprite.Create(tex, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
            _whiteSprite.name = "RuntimeWhiteSprite";
            return _whiteSprite;
        }

        // Anti-aliased sprite: fading edge instead of a hard one.
        public static Sprite GetCircleSprite()
        {
            // Same cache rule as the white sprite: built once and then reused.
            if (_circleSprite != null) return _circleSprite;

            // Mipmaps plus trilinear filtering keep the soft edge smooth when the circle is drawn
            // much smaller than 256 px; Clamp stops the edge from sampling the opposite side.
            Texture2D tex = new Texture2D(256, 256, TextureFormat.RGBA32, true);
            tex.filterMode = FilterMode.Trilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            // 127.5 is the exact middle of a 256-pixel grid (indices 0..255), so the circle is
            // symmetric about both axes.
            float center = 127.5f;
            float radius = center - 1f;
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Equals Clamp01(128 - dist): alpha is 1 up to 127 px from the centre and
                    // falls linearly to 0 at 128 px. For pixel (0,127): dx = -127.5, dy = -0.5,
                    // dist ≈ 127.50, alpha ≈ 0.50.
                    float alpha = Mathf.Clamp01(radius + 1.5f - dist);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Builds the mip chain from the pixels just written, then drops the readable CPU copy.
            tex.Apply(true, true);

            _circleSprite = Sprite.Create(tex, new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            _circleSprite.name = "RuntimeCircleSprite";
            return _circleSprite;
        }

        // Opaque circle (without alpha transition) — serves as a MASK.
        public static Sprite GetCircleMaskSprite()
        {
            // Cached in its own field, separate from the soft circle.
            if (_circleMaskSprite != null) return _circleMaskSprite;

            Texture2D tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            // Point filtering avoids blending neighbouring texels, so sampled alpha stays at 0 or
            // 1 instead of forming a soft rim.
            tex.filterMode = FilterMode.Point;

            float center = 127.5f;
            float radius = center - 1f;
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // A hard cut at 126.5 px, with no fade band.
                    float alpha = dist <= radius ? 1f : 0f;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply(false, true);

            _circleMaskSprite = Sprite.Create(tex, new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            _circleMaskSprite.name = "RuntimeCircleMaskSprite";
            return _circleMaskSprite;
        }

        // Rhombus shape (Manhattan distance = soft diagonal edges).
        public static Sprite GetDiamondSprite()
        {
            if (_diamondSprite != null) return _diamondSprite;

            // Bilinear without mipmaps, so the 1-pixel fade band computed below is what gets
            // sampled at roughly native size.
            Texture2D tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            float center = 127.5f;
            // 127.5 * 0.92 ≈ 117.3, so the tips reach from about 10.2 to 244.8 px and leave a
            // transparent margin of about 10 px on every side.
            float radius = center * 0.92f;
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float dist = Mathf.Abs(x - center) + Mathf.Abs(y - center);
                    // Manhattan distance divided by √2 is the perpendicular distance to the
                    // diagonal edge, and +0.5 puts alpha at exactly 0.5 on the edge line. At dist
                    // 117.3 alpha is 0.5; about 0.7 units of Manhattan distance further in or out
                    // it reaches 1 or 0.
                    float alpha = Mathf.Clamp01((radius - dist) / 1.4142135f + 0.5f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply(false, true);

            _diamondSprite = Sprite.Create(tex, new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            _diamondSprite.name = "RuntimeDiamondSprite";
            return _diamondSprite;
        }

        // ---------------------------------------------------------------
        // Layout helpers
        // ---------------------------------------------------------------

        private static void ApplyPivot(GameObject go, Vector2 pivot)
        {
            // Leaves things alone when the object is null or has no RectTransform, so preset
            // overloads pass their result in without checking.
            RectTransform rt = go != null ? go.GetComponent<RectTransform>() : null;
            if (rt != null) rt.pivot = pivot;
        }

        // ---------------------------------------------------------------
        // Base elements
        // ---------------------------------------------------------------

        public static GameObject CreateRoot(string name, Transform parent, bool startActive = false)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            // worldPositionStays is false, so the local layout values set next are taken as given,
            // not adjusted to keep a world position.
            rt.SetParent(parent, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            // Anchors 0..1 with zero offsets fill the parent exactly; the root starts hidden
            // unless startActive is passed.
            go.SetActive(startActive);
            return go;
        }

        public static RectTransform CreateRect(string name, Transform parent)
        {
            // Anchors, pivot and size stay at Unity's defaults; callers are expected to place the
            // rect, for example with SetRect or SetRectStretch.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        // Copies rect parameters of the source onto the target.
        public static void CopyRect(RectTransform source, RectTransform target)
        {
            // A missing source leaves the target as it was; a null target is not checked and
            // throws on the first assignment.
            if (source == null) return;
            // Anchors and pivot are copied before anchoredPosition and sizeDelta, because those
            // two values are read relative to the anchors and pivot; with all four equal, the copy
            // reproduces the source rectangle.
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.pivot = source.pivot;
            target.anchoredPosition = source.anchoredPosition;
            target.sizeDelta = source.sizeDelta;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;
        }

        public static RectTransform CreateStrip(RectTransform parent, string name,
            Color color, float offsetY, float height)
        {
            // The Image is added together with the RectTransform in the constructor, so
            // GetComponent below finds it.
            RectTransform t = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
            t.SetParent(parent, false);

            // Both anchors sit on the parent's bottom-left corner and the pivot is top-left, so
            // offsetY is the height of the strip's top edge above the parent's bottom edge.
            t.anchorMin = t.anchorMax = new Vector2(0f, 0f);
            t.pivot = new Vector2(0f, 1f);
            t.anchoredPosition = new Vector2(0f, offsetY);
            // With both anchors on one point, sizeDelta is the absolute size: the strip is 0 px
            // wide and `height` px tall when returned.
            t.sizeDelta = new Vector2(0f, height);

            Image bg = t.GetComponent<Image>();
            bg.color = color;
            // The strip is drawn but does not take pointer events, so clicks reach whatever lies
            // beneath.
            bg.raycastTarget = false;
            return t;
        }

        // Sets the rectangle directly:
        // - anchorMin / anchorMax (fractional coordinates 0..1 relative to the parent),
        // - pivot (anchor point of the element itself),
        // - anchoredPosition (shift relative to the anchor/pivot),
        // - sizeDelta (width x height in pixels).
        public static RectTransform SetRect(RectTransform rt,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
            Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = anchoredPosition;
            rt.sizeDelta = sizeDelta;
            return rt;
        }

        // Preset version: anchor/pivot from the Presets set, position and size are given directly.
        public static RectTransform SetRect(RectTransform rt, UiFactory.RectPreset preset,
            Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            // Every preset overload and shortcut below funnels into the explicit SetRect above, so
            // all anchor, pivot, position and size writes happen in one place.
            return SetRect(rt, preset.AnchorMin, preset.AnchorMax, preset.Pivot, anchoredPosition, sizeDelta);
        }

        // Convenience shortcuts for the main windows (size + position set manually).
        public static RectTransform SetTopLeft(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.TopLeft, anchoredPosition, sizeDelta);
        }

        public static RectTransform SetTopCenter(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.TopCenter, anchoredPosition, sizeDelta);
        }

        /// <summary>
        /// With the TopRight preset, positions are measured from the parent's top-right corner, so
        /// inward means negative x and y: (-10, -10) with size (200, 100) puts the rect's top-right
        /// corner 10 px in from both edges.
        /// </summary>
        public static RectTransform SetTopRight(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.TopRight, anchoredPosition, sizeDelta);
        }

        public static RectTransform SetCenter(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.Center, anchoredPosition, sizeDelta);
        }

        public static RectTransform SetBottomLeft(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.BottomLeft, anchoredPosition, sizeDelta);
        }

        public static RectTransform SetBottomCenter(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.BottomCenter, anchoredPosition, sizeDelta);
        }

        public static RectTransform SetBottomRight(RectTransform rt, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            return SetRect(rt, UiFactory.Presets.BottomRight, anchoredPosition, sizeDelta);
        }

        // Variant with preset: keeps both the anchor and the pivot of the preset.
        public static GameObject CreateWoodPanel(Transform parent, string name,
            UiFactory.RectPreset preset, Vector2 position, Vector2 size, bool draggable)
        {
            // The explicit-anchor overload makes the panel; the preset only adds its pivot
            // afterwards.
            GameObject go = CreateWoodPanel(parent, name, preset.AnchorMin, preset.AnchorMax,
                position, size, draggable);
            // Without this step the panel would keep whatever pivot it got when it was made, not
            // the preset's.
            ApplyPivot(go, preset.Pivot);
            return go;
        }

        // Shortcut with the Center preset.
        public static GameObject CreateWoodPanelCenter(Transform parent, string name,
            Vector2 position, Vector2 size, bool draggable)
        {
            return CreateWoodPanel(parent, name, UiFactory.Presets.Center, position, size, draggable);
        }

        // The main version — anchor is given EXPLICITLY (Min, Max).
        public static GameObject CreateWoodPanel(Transform parent, string name,
            Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, Vector2 size, bool draggable)
        {
            // The name is set after creation, so any name the panel got when it was built is
            // overwritten by the caller's.
            GameObject go = UiPanel.CreateWood(parent,
                UiPlacement.Between(anchorMin, anchorMax, position, size),
                draggable).gameObject;
            go.name = name;
            return go;
        }

        // ---------------------------------------------------------------
        // Text
        // ---------------------------------------------------------------

        // Variant with preset: keeps both the anchor and the pivot of the preset.
        public static (GameObject go, Text text) CreateText(Transform parent, string name, string text,
            UiFactory.RectPreset preset, Vector2 position, Vector2 size,
            Font font, int fontSize, Color color, bool outline, Color outlineColor)
        {
            (GameObject go, Text text) pair = CreateText(parent, name, text, preset.AnchorMin, preset.AnchorMax,
                position, size, font, fontSize, color, outline, outlineColor);
            ApplyPivot(pair.go, preset.Pivot);
            return pair;
        }

        public static (GameObject go, Text text) CreateTextTopLeft(Transform parent, string name, string text,
            Vector2 position, Vector2 size, Font font, int fontSize, Color color,
            bool outline, Color outlineColor)
        {
            return CreateText(parent, name, text, UiFactory.Presets.TopLeft, position, size,
                font, fontSize, color, outline, outlineColor);
        }

        public static (GameObject go, Text text) CreateTextTopCenter(Transform parent, string name, string text,
            Vector2 position, Vector2 size, Font font, int fontSize, Color color,
            bool outline, Color outlineColor)
        {
            return CreateText(parent, name, text, UiFactory.Presets.TopCenter, position, size,
                font, fontSize, color, outline, outlineColor);
        }

        public static (GameObject go, Text text) CreateTextTopRight(Transform parent, string name, string text,
            Vector2 position, Vector2 size, Font font, int fontSize, Color color,
            bool outline, Color outlineColor)
        {
            return CreateText(parent, name, text, UiFactory.Presets.TopRight, position, size,
                font, fontSize, color, outline, outlineColor);
        }

        // Customizable anchor (for nonstandard cases — e.g. a centered rectangle).
        public static (GameObject go, Text text) CreateText(Transform parent, string name, string text,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size,
            Font font, int fontSize, Color color, bool outline, Color outlineColor)
        {
            // The alignment is always UpperLeft here; callers that want other alignment change
            // Text.alignment on the result, as CreateNumberToken does.
            UiTextStyle style = new UiTextStyle(font, fontSize, color, outline,
                TextAnchor.UpperLeft, outlineColor);
            // The name is applied afterwards, like the panels, and both the GameObject and the
            // Text are returned so callers need no GetComponent.
            Text ui = UiText.Create(parent, text,
                UiPlacement.Between(anchorMin, anchorMax, position, size), style);
            ui.gameObject.name = name;
            return (ui.gameObject, ui);
        }

        // ---------------------------------------------------------------
        // Buttons
        // ---------------------------------------------------------------

        // Variant with preset: keeps both the anchor and the pivot of the preset.
        public static (GameObject go, Button button, Text label) CreateButton(Transform parent, string name, string caption,
            UiFactory.RectPreset preset, Vector2 position, Vector2 size)
        {
            (GameObject go, Button button, Text label) data = CreateButton(parent, name, caption, preset.AnchorMin, preset.AnchorMax,
                position, size);
            ApplyPivot(data.go, preset.Pivot);
            return data;
        }

        public static (GameObject go, Button button, Text label) CreateButtonTopLeft(Transform parent, string name, string caption,
            Vector2 position, Vector2 size)
        {
            return CreateButton(parent, name, caption, UiFactory.Presets.TopLeft, position, size);
        }

        public static (GameObject go, Button button, Text label) CreateButtonTopRight(Transform parent, string name, string caption,
            Vector2 position, Vector2 size)
        {
            return CreateButton(parent, name, caption, UiFactory.Presets.TopRight, position, size);
        }

        public static (GameObject go, Button button, Text label) CreateButtonTopCenter(Transform parent, string name, string caption,
            Vector2 position, Vector2 size)
        {
            return CreateButton(parent, name, caption, UiFactory.Presets.TopCenter, position, size);
        }

        public static (GameObject go, Button button, Text label) CreateButtonBottomCenter(Transform parent, string name, string caption,
            Vector2 position, Vector2 size)
        {
            return CreateButton(parent, name, caption, UiFactory.Presets.BottomCenter, position, size);
        }

        public static (GameObject go, Button button, Text label) CreateButton(Transform parent, string name, string caption,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size)
        {
            Button button = UiButton.Create(parent, caption,
                UiPlacement.Between(anchorMin, anchorMax, position, size));
            GameObject go = button.gameObject;
            go.name = name;
            // The include-inactive flag also finds a label on a disabled child; the first Text on
            // the button or its children is returned, or null if there is none.
            Text label = go.GetComponentInChildren<Text>(true);
            return (go, button, label);
        }

        // ---------------------------------------------------------------
        // Number token
        // ---------------------------------------------------------------

        public static (GameObject go, Image background, Text text) CreateNumberToken(Transform parent, string name,
            UiFactory.RectPreset preset, Vector2 position, float diameter,
            Color backgroundColor, Font font, int fontSize, Color textColor)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // The token is square with side `diameter`, so the circle sprite below stays round.
            SetRect((RectTransform)go.transform, preset, position, new Vector2(diameter, diameter));

            // The soft circle sprite is used, not the mask sprite, so the token's rim fades over
            // one pixel.
            Image bg = go.AddComponent<Image>();
            bg.sprite = GetCircleSprite();
            bg.color = backgroundColor;
            bg.raycastTarget = false;

            // The number text is a child of the same size centred on the token and starts empty;
            // callers fill it through the returned Text.
            Text text = CreateText(go.transform, "Number", "",
                UiFactory.Presets.Center, Vector2.zero, new Vector2(diameter, diameter),
                font, fontSize, textColor, outline: true, outlineColor: Color.black).text;
            // Overrides the UpperLeft alignment CreateText always sets, so digits sit in the
            // middle of the circle.
            text.alignment = TextAnchor.MiddleCenter;
            text.raycastTarget = false;

            return (go, bg, text);
        }


        // ---------------------------------------------------------------
        // Layer helpers (a full-screen RectTransform without its own sprite).
        // ---------------------------------------------------------------

        public static T CreateLayer<T>(string name, Transform parent) where T : Graphic
        {
            RectTransform rt = CreateRect(name, parent);
            // Zero offsets make the layer cover its parent exactly; raycastTarget is turned off so
            // the layer never blocks input to elements under it.
            SetRectStretch(rt, Vector2.zero, Vector2.zero);
            T graphic = rt.gameObject.AddComponent<T>();
            graphic.raycastTarget = false;
            return graphic;
        }

        // Full page layer with its own Canvas.
        public static T CreateAnimatedLayer<T>(string name, Transform parent) where T : Graphic
        {
            RectTransform rt = CreateRect(name, parent);
            SetRectStretch(rt, Vector2.zero, Vector2.zero);
            // A nested Canvas makes the layer its own batch, so changes to it are rebuilt apart
            // from the parent canvas's other content.
            rt.gameObject.AddComponent<Canvas>();
            T graphic = rt.gameObject.AddComponent<T>();
            graphic.raycastTarget = false;
            return graphic;
        }

        public static RectTransform SetRectStretch(RectTransform rt, Vector2 offsetMin, Vector2 offsetMax)
        {
            // offsetMin is the inset from the parent's bottom-left and offsetMax from its
            // top-right: (10,10) and (-10,-10) leave a 10 px border all round, and positive
            // offsetMax values push the rect outside the parent.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            return rt;
        }

        // --- Raw layout planes for stretched elements ---

        // Across the whole top edge, `top` pixels from it, `height` high.
        public static RectTransform SetStretchXTop(RectTransform rt, float left, float right, float top, float height)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // Example: left 10, right 20, top 5, height 30 gives offsetMin (10, -35) and offsetMax
            // (-20, -5): 10 px in from the left, 20 px in from the right, and 5 to 35 px below the
            // top.
            rt.offsetMin = new Vector2(left, -(top + height));
            rt.offsetMax = new Vector2(-right, -top);
            return rt;
        }

        // Flush to the right edge, full height, `width` wide, `marginRight` px from the edge
        // and `marginTop` / `marginBottom` from the top / bottom edge.
        public static RectTransform SetStretchYRight(RectTransform rt, float width,
            float marginRight, float marginTop, float marginBottom)
        {
            rt.anchorMin = new Vector2(1f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(width, 0f);
            // The width comes from the offsets: offsetMax.x - offsetMin.x = width. With width 12,
            // marginRight 4, marginTop 8 and marginBottom 6, offsetMin is (-16, 6) and offsetMax
            // is (-4, -8).
            rt.offsetMin = new Vector2(-(width + marginRight), marginBottom);
            rt.offsetMax = new Vector2(-marginRight, -marginTop);
            return rt;
        }

        // Text stretched across the top edge; `dummySize` is only used for the initial creation,
        // the final rectangle is set through SetStretchXTop.
        public static (GameObject go, Text text) CreateTextStretchXTop(Transform parent, string name, string text,
            float left, float right, float top, float height,
            Font font, int fontSize, Color color, bool outline, Color outlineColor,
            Vector2 dummySize)
        {
            (GameObject go, Text text) pair = CreateText(parent, name, text, UiFactory.Presets.StretchXTop, Vector2.zero, dummySize,
                font, fontSize, color, outline, outlineColor);
            // The final rectangle is set here and replaces the size passed to CreateText, so
            // dummySize never shows in the layout.
            SetStretchXTop(pair.go.GetComponent<RectTransform>(), left, right, top, height);
            return pair;
        }

        // ---------------------------------------------------------------
        // Presets — centralized definitions of anchors/pivots.
        // - left corner → pivot in the corner;
        // - right corner → mirrored on X;
        // - center → pivot 0.5/0.5.
        // ---------------------------------------------------------------

        internal readonly struct RectPreset
        {
            /// <summary>
            /// Immutable trio passed by value; AnchorMin equal to AnchorMax marks a point anchor,
            /// where sizeDelta is the element's full size.
            /// </summary>
            public readonly Vector2 AnchorMin;
            public readonly Vector2 AnchorMax;
            public readonly Vector2 Pivot;

            public RectPreset(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
            {
                AnchorMin = anchorMin;
                AnchorMax = anchorMax;
                Pivot = pivot;
            }
        }

        internal static class Presets
        {
            /// <summary>
            /// In every corner and centre preset, the pivot equals the anchor, so a zero position
            /// puts the element's matching corner or centre exactly on that point of the parent.
            /// </summary>
            public static readonly RectPreset TopLeft = new UiFactory.RectPreset(new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f));
            public static readonly RectPreset TopCenter = new UiFactory.RectPreset(new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f));
            public static readonly RectPreset TopRight = new UiFactory.RectPreset(new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f));
            public static readonly RectPreset Center = new UiFactory.RectPreset(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
            /// <summary>
            /// Bottom presets give positive y as moving up from the parent's bottom edge; left
            /// presets give positive x as moving right.
            /// </summary>
            public static readonly RectPreset BottomLeft = new UiFactory.RectPreset(new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f));
            public static readonly RectPreset BottomCenter = new UiFactory.RectPreset(new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f));
            public static readonly RectPreset BottomRight = new UiFactory.RectPreset(new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(1f, 0f));

            // The whole parent (anchor-in-four-corners).
            public static readonly RectPreset StretchFull = new UiFactory.RectPreset(new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f));

            // Stretches horizontally, the top edge is at the parent's top edge.
            public static readonly RectPreset StretchXTop = new UiFactory.RectPreset(new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f));

            // Stretches vertically, flush to the parent's right edge, 50% pivot along the Y axis.
            public static readonly RectPreset StretchYRight = new UiFactory.RectPreset(new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0.5f));
        }
    }
}
