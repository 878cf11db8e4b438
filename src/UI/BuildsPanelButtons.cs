using System;
using Integration;
using M2Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // The builds panel's buttons: a top row of two cells (Save, Paste) and a 2x2 block acting on the
    // selected build (Plan, Copy, Rename, Delete), numbered as BuildsListNavigation numbers them.
    // The gamepad cursor is a frame drawn around the button under it.
    internal sealed class BuildsPanelButtons
    {
        private static readonly string[] TopKeys = { "tt_ui_builds_save_tree", "tt_ui_builds_paste" };
        private static readonly string[] BlockKeys =
            { "tt_ui_builds_apply", "tt_ui_builds_copy_code", "tt_ui_builds_rename", "tt_ui_builds_delete" };

        /// <summary>A mouse click on a top cell or a block button, with its index.</summary>
        public Action<int> TopClicked;
        public Action<int> BlockClicked;

        private readonly TalentUiLayout _layout;
        private readonly Button[] _top;
        private readonly Button[] _block;
        private readonly RectTransform _cursor;
        private RectTransform _cursorOn;

        public BuildsPanelButtons(TalentUiLayout layout, Transform parent)
        {
            _layout = layout;
            // Made before the buttons, so it draws under them and only its rim shows.
            GameObject cursor = new GameObject("Builds_Cursor", typeof(RectTransform), typeof(Image));
            cursor.transform.SetParent(parent, false);
            _cursor = (RectTransform)cursor.transform;
            Image frame = cursor.GetComponent<Image>();
            frame.color = UiTheme.Colors.Orange;
            frame.raycastTarget = false;
            cursor.SetActive(false);

            _top = Make(parent, "Builds_Top", TopKeys, cell => TopClicked?.Invoke(cell));
            _block = Make(parent, "Builds_Block", BlockKeys, button => BlockClicked?.Invoke(button));
        }

        public float TopRowHeight => _layout.BuildsButtonSize.y;
        public float BlockHeight => 2f * _layout.BuildsButtonSize.y + _layout.HeaderButtonGap;

        public void ApplyLocalization()
        {
            for (int i = 0; i < _top.Length; i++) Label(_top[i]).text = TalentLocalization.T(TopKeys[i]);
            for (int i = 0; i < _block.Length; i++) Label(_block[i]).text = TalentLocalization.T(BlockKeys[i]);
        }

        /// <summary>
        /// The frame sits on the top cell or on the block button the cursor is on; on a list row, or
        /// without a gamepad, there is none.
        /// </summary>
        public void ShowCursor(BuildsListNavigation nav, bool gamepad)
        {
            _cursorOn = !gamepad || nav == null ? null
                : nav.InButtons ? (RectTransform)_block[nav.Button].transform
                : nav.OnTopRow ? (RectTransform)_top[nav.TopCell].transform
                : null;
            PlaceCursor();
        }

        public void PressTop(int cell)
        {
            if (CanPressTop(cell)) TopClicked?.Invoke(cell);
        }

        public void PressBlock(int button)
        {
            if (CanPressBlock(button)) BlockClicked?.Invoke(button);
        }

        public bool CanPressTop(int cell) => cell >= 0 && cell < _top.Length && _top[cell].interactable;
        public bool CanPressBlock(int button) => button >= 0 && button < _block.Length && _block[button].interactable;
        public string TopCaption(int cell) => Label(_top[cell]).text;
        public string BlockCaption(int button) => Label(_block[button]).text;
        public RectTransform BlockRect(int button) => (RectTransform)_block[button].transform;

        public void SetInteractable(bool canSave, bool canPlan, bool hasSelection)
        {
            _top[BuildsListNavigation.SaveCell].interactable = canSave;
            _top[BuildsListNavigation.PasteCell].interactable = true;
            _block[BuildsListNavigation.Plan].interactable = canPlan;
            _block[BuildsListNavigation.CopyCode].interactable = hasSelection;
            _block[BuildsListNavigation.Rename].interactable = hasSelection;
            _block[BuildsListNavigation.Delete].interactable = hasSelection;
        }

        /// <summary>Two buttons side by side, each as wide as the widest caption needs.</summary>
        public float NeededWidth()
        {
            float widest = 0f;
            foreach (Button b in _top) widest = Mathf.Max(widest, Label(b).preferredWidth);
            foreach (Button b in _block) widest = Mathf.Max(widest, Label(b).preferredWidth);
            return 2f * Mathf.Max(_layout.BuildsButtonSize.x, widest + _layout.ButtonCaptionPadding) + _layout.HeaderButtonGap;
        }

        /// <summary>The top row, y below the panel's top, across width inside the padding.</summary>
        public void PlaceTopRow(float y, float width) => Place(_top, y, width);

        public void PlaceBlock(float y, float width) => Place(_block, y, width);

        private void Place(Button[] buttons, float y, float width)
        {
            float gap = _layout.HeaderButtonGap;
            float height = _layout.BuildsButtonSize.y;
            float buttonWidth = (width - gap) * 0.5f;
            for (int i = 0; i < buttons.Length; i++)
            {
                int column = i % BuildsListNavigation.ButtonColumns;
                int row = i / BuildsListNavigation.ButtonColumns;
                var rt = (RectTransform)buttons[i].transform;
                rt.anchoredPosition = new Vector2(_layout.StatsPanelPaddingH + column * (buttonWidth + gap), -(y + row * (height + gap)));
                rt.sizeDelta = new Vector2(buttonWidth, height);
            }
            PlaceCursor();
        }

        private void PlaceCursor()
        {
            bool shown = _cursorOn != null;
            if (_cursor.gameObject.activeSelf != shown) _cursor.gameObject.SetActive(shown);
            if (!shown) return;
            float frame = _layout.ButtonCursorFrameWidth;
            UiFactory.CopyRect(_cursorOn, _cursor);
            _cursor.anchoredPosition = _cursorOn.anchoredPosition + new Vector2(-frame, frame);
            _cursor.sizeDelta = _cursorOn.sizeDelta + new Vector2(2f * frame, 2f * frame);
        }

        private Button[] Make(Transform parent, string name, string[] keys, Action<int> clicked)
        {
            var buttons = new Button[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                int index = i;
                buttons[i] = UiFactory.CreateButtonTopLeft(parent, $"{name}{i}", TalentLocalization.T(keys[i]),
                    Vector2.zero, _layout.BuildsButtonSize).button;
                buttons[i].onClick.AddListener(() => clicked(index));
            }
            return buttons;
        }

        private static Text Label(Button button) => button.GetComponentInChildren<Text>(true);
    }
}
