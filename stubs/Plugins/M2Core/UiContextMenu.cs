// Stand-in for M2Core (the author's shared library): a one-level context menu of clickable rows.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace M2Core.UI
{
    public sealed class UiMenuItem
    {
        public string Label { get; }
        public Action Action { get; }
        public bool Enabled { get; }

        public UiMenuItem(string label, Action action, bool enabled = true)
        {
            Label = label;
            Action = action;
            Enabled = enabled;
        }
    }

    public sealed class UiMenuStyle
    {
        public Sprite Background { get; set; }
        public Color BackgroundColor { get; set; } = new Color(0f, 0f, 0f, 0.85f);
        public Color HighlightColor { get; set; } = new Color(1f, 1f, 1f, 0.15f);
        public Color DisabledTextColor { get; set; } = Color.gray;
        public int FontSize { get; set; } = 16;
        public float RowHeight { get; set; } = 28f;
        public float PaddingX { get; set; } = 8f;
        public float PaddingY { get; set; } = 4f;
    }

    /// <summary>At most one menu is open; picking an enabled row closes it and runs the row's action.</summary>
    public static class UiContextMenu
    {
        private static GameObject _open;

        /// <summary>Opens the menu under the anchor, as wide as the anchor.</summary>
        public static void Open(List<UiMenuItem> items, RectTransform anchor, UiMenuStyle style)
        {
            Close();
            var corners = new Vector3[4];
            anchor.GetWorldCorners(corners);
            Transform parent = UiRoot.Front != null ? UiRoot.Front : anchor.root;
            var menu = new UiPlacement(Vector2.zero, Vector2.zero, new Vector2(0f, 1f), Vector2.zero,
                new Vector2(anchor.rect.width, items.Count * style.RowHeight + 2f * style.PaddingY)).Create("M2Core_ContextMenu", parent);
            menu.position = corners[0];
            menu.SetAsLastSibling();
            var background = menu.gameObject.AddComponent<Image>();
            background.sprite = style.Background;
            background.type = Image.Type.Sliced;
            background.color = style.BackgroundColor;
            _open = menu.gameObject;

            for (int i = 0; i < items.Count; i++)
            {
                UiMenuItem item = items[i];
                var row = new UiPlacement(new Vector2(0f, 1f), Vector2.one, new Vector2(0.5f, 1f),
                    new Vector2(0f, -(style.PaddingY + i * style.RowHeight)), new Vector2(0f, style.RowHeight)).Create("Item", menu);
                var image = row.gameObject.AddComponent<Image>();
                image.color = Color.clear;
                var button = row.gameObject.AddComponent<Button>();
                button.interactable = item.Enabled;
                button.onClick.AddListener(() =>
                {
                    Close();
                    item.Action?.Invoke();
                });
                if (item.Enabled) row.gameObject.AddComponent<MenuRowHighlight>().Setup(image, style.HighlightColor);
                UiText.Create(row, item.Label, UiPlacement.Stretch(style.PaddingX, 0f, style.PaddingX, 0f),
                    UiTextStyle.Body.WithSize(style.FontSize).WithColor(item.Enabled ? Color.white : style.DisabledTextColor), false);
            }
        }

        public static void Close()
        {
            if (_open != null) UnityEngine.Object.Destroy(_open);
            _open = null;
        }

        private sealed class MenuRowHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            private Image _image;
            private Color _highlight;

            public void Setup(Image image, Color highlight)
            {
                _image = image;
                _highlight = highlight;
            }

            public void OnPointerEnter(PointerEventData eventData) => _image.color = _highlight;
            public void OnPointerExit(PointerEventData eventData) => _image.color = Color.clear;
        }
    }
}
