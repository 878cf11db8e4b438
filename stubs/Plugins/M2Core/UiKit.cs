// Stand-in for M2Core (the author's shared library): the UI kit's theme, sprites, text styles,
// placements and ready-made controls. Sprites and fonts are blank placeholders named like the game's.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace M2Core.UI
{
    public static class UiTheme
    {
        public static class Colors
        {
            public static readonly Color Orange = new Color(1f, 0.631f, 0.235f, 1f);
            public static readonly Color Yellow = new Color(1f, 0.85f, 0.35f, 1f);
        }

        public static class Fonts
        {
            public static readonly Font Body = new Font("AveriaSerifLibre-Bold");
            public static readonly Font Norse = new Font("Norse");
        }
    }

    public static class UiSprites
    {
        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        /// <summary>The sprite of that name, one per name.</summary>
        public static Sprite Get(string name)
        {
            if (Cache.TryGetValue(name, out Sprite sprite) && sprite != null) return sprite;
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return Cache[name] = sprite;
        }
    }

    public sealed record UiTextStyle(Font Font, int Size, Color Color, bool Outline, TextAnchor Alignment, Color OutlineColor)
    {
        public static readonly UiTextStyle Body = new UiTextStyle(UiTheme.Fonts.Body, 16, Color.white, true, TextAnchor.MiddleLeft, Color.black);

        public UiTextStyle WithSize(int size) => this with { Size = size };
        public UiTextStyle WithColor(Color color) => this with { Color = color };
        public UiTextStyle WithAlignment(TextAnchor alignment) => this with { Alignment = alignment };

        internal void ApplyTo(Text text)
        {
            text.font = Font;
            text.fontSize = Size;
            text.color = Color;
            text.alignment = Alignment;
            if (!Outline) return;
            var outline = text.gameObject.AddComponent<Outline>();
            outline.effectColor = OutlineColor;
            outline.effectDistance = new Vector2(1f, -1f);
        }
    }

    /// <summary>Where a RectTransform sits in its parent: anchors, pivot, position and size.</summary>
    public readonly record struct UiPlacement(Vector2 AnchorMin, Vector2 AnchorMax, Vector2 Pivot, Vector2 Position, Vector2 Size)
    {
        private static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);

        /// <summary>Fills the parent, inset by the given margins.</summary>
        public static UiPlacement Stretch(float left, float top, float right, float bottom) =>
            new UiPlacement(Vector2.zero, Vector2.one, Centre,
                new Vector2((left - right) * 0.5f, (bottom - top) * 0.5f), new Vector2(-(left + right), -(top + bottom)));

        public static UiPlacement At(Vector2 anchor, Vector2 size, Vector2 position, Vector2 pivot) =>
            new UiPlacement(anchor, anchor, pivot, position, size);

        public static UiPlacement Between(Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size) =>
            new UiPlacement(anchorMin, anchorMax, Centre, position, size);

        public void ApplyTo(RectTransform rect)
        {
            rect.anchorMin = AnchorMin;
            rect.anchorMax = AnchorMax;
            rect.pivot = Pivot;
            rect.anchoredPosition = Position;
            rect.sizeDelta = Size;
        }

        internal RectTransform Create(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            ApplyTo(rect);
            return rect;
        }
    }

    public static class UiText
    {
        public static Text Create(Transform parent, string text, UiPlacement placement, UiTextStyle style, bool raycastTarget = true)
        {
            var label = placement.Create("Text", parent).gameObject.AddComponent<Text>();
            style.ApplyTo(label);
            label.text = text;
            label.raycastTarget = raycastTarget;
            return label;
        }
    }

    public static class UiButton
    {
        public static Button Create(Transform parent, string caption, UiPlacement placement)
        {
            var go = placement.Create("Button", parent).gameObject;
            var image = go.AddComponent<Image>();
            image.sprite = UiSprites.Get("button");
            image.type = Image.Type.Sliced;
            var button = go.AddComponent<Button>();
            UiText.Create(go.transform, caption, UiPlacement.Stretch(0f, 0f, 0f, 0f),
                UiTextStyle.Body.WithAlignment(TextAnchor.MiddleCenter), false);
            return button;
        }
    }

    public static class UiPanel
    {
        /// <summary>A wood-framed panel; the draggable flag is accepted but panels are not dragged here.</summary>
        public static RectTransform CreateWood(Transform parent, UiPlacement placement, bool draggable)
        {
            var rect = placement.Create("WoodPanel", parent);
            var image = rect.gameObject.AddComponent<Image>();
            image.sprite = UiSprites.Get("woodpanel");
            image.type = Image.Type.Sliced;
            return rect;
        }
    }

    public static class UiInput
    {
        public static readonly UiTextStyle DefaultText = UiTextStyle.Body with { Outline = false };

        /// <summary>A text field with its text and a grey placeholder of the given style.</summary>
        public static InputField Create(Transform parent, UiPlacement placement, UiTextStyle style)
        {
            var go = placement.Create("InputField", parent).gameObject;
            var image = go.AddComponent<Image>();
            image.sprite = UiSprites.Get("text_field");
            image.type = Image.Type.Sliced;
            var field = go.AddComponent<InputField>();
            var inset = UiPlacement.Stretch(8f, 4f, 8f, 4f);
            field.textComponent = UiText.Create(go.transform, "", inset, style, false);
            field.placeholder = UiText.Create(go.transform, "", inset, style.WithColor(new Color(1f, 1f, 1f, 0.4f)), false);
            return field;
        }
    }

    public sealed class UiScrollOptions
    {
        public static readonly UiScrollOptions VerticalOnly = new UiScrollOptions { Vertical = true, HandleSize = 10f };

        public bool Horizontal { get; init; }
        public bool Vertical { get; init; }
        /// <summary>Width kept free beside the viewport for the scroll handle.</summary>
        public float HandleSize { get; init; }
    }

    public static class UiScroll
    {
        /// <summary>A scroll view whose content stacks its children downwards and grows to fit them.</summary>
        public static ScrollRect Create(Transform parent, UiPlacement placement, UiScrollOptions options)
        {
            var go = placement.Create("Scroll", parent).gameObject;
            var scroll = go.AddComponent<ScrollRect>();
            float handle = options.HandleSize;
            var viewport = UiPlacement.Stretch(0f, 0f, options.Vertical ? handle : 0f, options.Horizontal ? handle : 0f)
                .Create("Viewport", go.transform);
            var content = new UiPlacement(new Vector2(0f, 1f), Vector2.one, new Vector2(0.5f, 1f), Vector2.zero, Vector2.zero)
                .Create("Content", viewport);
            var layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childControlWidth = layout.childControlHeight = layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = options.Horizontal;
            scroll.vertical = options.Vertical;
            return scroll;
        }
    }
}
