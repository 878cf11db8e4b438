using System;
using M2Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Yes / No modal. Build once under a parent RectTransform, leave hidden, call
    /// <see cref="Show"/> to pop it up with a custom message. Has its own screen-wide
    /// translucent backdrop so the player can't interact with the window underneath.
    /// </summary>
    internal sealed class TalentConfirmDialog
    {
        private Text _label;
        private Text _confirmLabel;
        private Text _cancelLabel;
        private Button _confirmButton;
        private Button _cancelButton;
        private Action _onConfirm;

        public GameObject Root { get; private set; }
        public bool IsVisible => Root != null && Root.activeSelf;

        private static TalentUiLayout Layout => TalentUiLayout.Default;

        public void Build(RectTransform parent)
        {
            // Build runs once; later calls keep the existing dialog.
            if (Root != null) return;

            // Full-screen backdrop attached to the supplied parent rect.
            Root = new GameObject("ConfirmDialog", typeof(RectTransform), typeof(Image));
            Root.transform.SetParent(parent, false);
            var rootRt = (RectTransform)Root.transform;
            UiFactory.SetRectStretch(rootRt, Vector2.zero, Vector2.zero);

            var backdrop = Root.GetComponent<Image>();
            backdrop.sprite = UiFactory.GetWhiteSprite();
            backdrop.color = new Color(0f, 0f, 0f, 0.6f);
            // Backdrop is the blocker.
            backdrop.raycastTarget = true;

            var box = UiFactory.CreateWoodPanelCenter(
                Root.transform, "Box", Vector2.zero, Layout.ConfirmDialogSize, false);

            // 16px message text.
            var label = UiFactory.CreateTextTopCenter(
                box.transform, "Text", "",
                Layout.ConfirmDialogTextOffset,
                Layout.ConfirmDialogTextSize,
                UiTheme.Fonts.Body, 16, Color.white, true, Color.black
            ).Item2;
            label.alignment = TextAnchor.MiddleCenter;
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Rich text is off, so tags in the message show as literal text.
            label.supportRichText = false;
            _label = label;

            var yes = UiFactory.CreateButtonBottomCenter(
                box.transform, "ConfirmButton",
                Integration.TalentLocalization.T("tt_ui_yes"),
                Layout.ConfirmButtonOffset, Layout.ConfirmDialogButtonSize);
            yes.Item2.onClick.AddListener(OnConfirmClicked);
            _confirmLabel = yes.Item3;
            _confirmButton = yes.Item2;

            var no = UiFactory.CreateButtonBottomCenter(
                box.transform, "CancelButton",
                Integration.TalentLocalization.T("tt_ui_no"),
                Layout.CancelButtonOffset, Layout.ConfirmDialogButtonSize);
            // No hides the dialog without running the callback.
            no.Item2.onClick.AddListener(Hide);
            _cancelLabel = no.Item3;
            _cancelButton = no.Item2;

            // The dialog starts hidden with no callback.
            Hide();
        }

        /// <summary>
        /// Bind A→Yes (confirm) and B→No (cancel) for gamepad use.
        /// </summary>
        public void BindGamepad()
        {
            GamepadHints.Bind(_confirmButton, "JoyButtonA");
            GamepadHints.Bind(_cancelButton, null, "JoyButtonB");
        }

        /// <summary>
        /// Pop the dialog up with the supplied <paramref name="message"/>. When the player
        /// clicks Yes, <paramref name="onConfirm"/> fires; clicking No just hides.
        /// </summary>
        public void Show(string message, Action onConfirm)
        {
            // Show before Build does nothing and drops the callback.
            if (Root == null) return;
            _onConfirm = onConfirm;
            if (_label != null) _label.text = message ?? "";
            Root.SetActive(true);
            // Moving the dialog last among its siblings makes it draw over them and receive
            // raycasts first.
            Root.transform.SetAsLastSibling();
        }

        public void Hide()
        {
            // Clearing the callback means a later hide or a No click never runs a stale confirm.
            _onConfirm = null;
            Root?.SetActive(false);
        }

        public void ApplyLocalization()
        {
            if (_confirmLabel != null) _confirmLabel.text = Integration.TalentLocalization.T("tt_ui_yes");
            if (_cancelLabel != null) _cancelLabel.text = Integration.TalentLocalization.T("tt_ui_no");
        }

        private void OnConfirmClicked()
        {
            // The callback is taken before Hide, which clears it. Running it after hiding lets it
            // open the dialog again with a new message without being hidden straight after.
            Action cb = _onConfirm;
            Hide();
            // Clear the A-button state so the press that confirmed the dialog isn't
            // handled again by the game's own UI navigation.
            if (ZInput.instance != null)
                ZInput.ResetButtonStatus("JoyButtonA");
            cb?.Invoke();
        }
    }
}
