/*
 * Shows a modal that asks the player to confirm applying talent points and runs a caller-supplied
 * action only when they accept. Build creates the dialog once: a dimmed blocker over the whole
 * parent, holding a wood panel with a message and yes/no buttons. It then hides the dialog. Show
 * fills in the point counts and raises the dialog above its siblings. The yes button hides it and
 * then calls the stored action, while the no button only hides it. BindGamepad works on the
 * buttons that Build stores.
 */
using System;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Confirmation modal for "Apply". Wood-panel-with-corners over a full-
    // screen blocker.
    internal sealed class TalentApplyConfirmDialog
    {
        public GameObject Root { get; private set; }
        public bool IsVisible => Root != null && Root.activeSelf;

        /// <summary>
        /// Reads TalentUiLayout.Default on each access rather than keeping a copy.
        /// </summary>
        private static TalentUiLayout Layout => TalentUiLayout.Default;

        private Text   _label;
        private Text   _confirmLabel;
        private Text   _cancelLabel;
        private Button _confirmButton;
        private Button _cancelButton;

        /// <summary>
        /// Set by Build and may be null, since it is invoked with a null check.
        /// </summary>
        private Action _onConfirm;

        public void Build(RectTransform parent, Action onConfirm)
        {
            // A second Build call keeps the first dialog and its callback; the new onConfirm is
            // ignored.
            if (Root != null) return;
            _onConfirm = onConfirm;

            // Fullscreen blocker stretched over the given parent.
            Root = new GameObject("ApplyConfirmDialog", typeof(RectTransform), typeof(Image));
            Root.transform.SetParent(parent, false);

            RectTransform rootRt = (RectTransform)Root.transform;
            // Zero offsets make the blocker cover the parent exactly, so no click behind it gets
            // through.
            UiFactory.SetRectStretch(rootRt, Vector2.zero, Vector2.zero);

            Image blocker = Root.GetComponent<Image>();
            blocker.sprite = UiFactory.GetWhiteSprite();
            blocker.color  = new UnityEngine.Color(0f, 0f, 0f, 0.6f);
            blocker.raycastTarget = true;   // absorbs clicks behind the dialog

            GameObject box = UiFactory.CreateWoodPanelCenter(
                Root.transform, "Box",
                Vector2.zero,
                Layout.ConfirmDialogSize,
                false);

            // TopCenter text so the message and the buttons land in fixed,
            // non-overlapping bands of the panel rather than all stacking at
            // its center.
            (GameObject _, Text txt) = UiFactory.CreateTextTopCenter(
                box.transform, "Text",
                "",
                Layout.ConfirmDialogTextOffset,
                Layout.ConfirmDialogTextSize,
                GUIManager.Instance.AveriaSerifBold, 16,
                Color.white, true, Color.black);
            // Message centered within its band, wrapping onto new lines.
            txt.alignment = TextAnchor.MiddleCenter;
            // Wrapping breaks long messages into lines within the fixed text width instead of
            // letting them run past the panel.
            txt.horizontalOverflow = HorizontalWrapMode.Wrap;
            _label = txt;

            (GameObject confirmGo, Button confirm, Text confirmTxt) =
                UiFactory.CreateButtonBottomCenter(
                    box.transform, "ConfirmButton",
                    Integration.JotunnLocalization.T("tt_ui_yes"),
                    Layout.ConfirmButtonOffset, Layout.ConfirmDialogButtonSize);
            confirm.onClick.AddListener(OnConfirmClicked);
            _confirmLabel  = confirmTxt;
            _confirmButton = confirm;

            (GameObject cancelGo, Button cancel, Text cancelTxt) =
                UiFactory.CreateButtonBottomCenter(
                    box.transform, "CancelButton",
                    Integration.JotunnLocalization.T("tt_ui_no"),
                    Layout.CancelButtonOffset, Layout.ConfirmDialogButtonSize);
            // Cancel only closes the dialog; the confirm action is not called.
            cancel.onClick.AddListener(Hide);
            _cancelLabel  = cancelTxt;
            _cancelButton = cancel;

            // The dialog is hidden until Show is called.
            Hide();
        }

        public void BindGamepad()
        {
            // Xbox face buttons: A / B.
            GamepadHints.Bind(_confirmButton, "JoyButtonA", null);
            GamepadHints.Bind(_cancelButton,  null, "JoyButtonB");
        }

        public void Show(int pointsToApply, int availableBeforeApply)
        {
            // Before Build there is nothing to show.
            if (Root == null) return;

            if (_label != null)
                _label.text = Integration.JotunnLocalization.Format(
                    "tt_ui_apply_confirm_text",
                    pointsToApply, availableBeforeApply);

            Root.SetActive(true);
            // Moving to last sibling draws the dialog over the other children of the parent, so
            // its blocker also sits in front of them for clicks.
            Root.transform.SetAsLastSibling();
        }

        public void Hide() => Root?.SetActive(false);

        // The dialog is built once, possibly before the player's language is
        // applied, so the button labels are re-read here.
        public void ApplyLocalization()
        {
            if (_confirmLabel != null) _confirmLabel.text = Integration.JotunnLocalization.T("tt_ui_yes");
            if (_cancelLabel  != null) _cancelLabel.text  = Integration.JotunnLocalization.T("tt_ui_no");
        }

        private void OnConfirmClicked()
        {
            // Hiding before invoking means that if the action calls Show again, the dialog stays
            // open; the reverse order would close it right after.
            Hide();
            _onConfirm?.Invoke();
        }
    }
}
