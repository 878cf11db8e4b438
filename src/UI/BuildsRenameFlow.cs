using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Builds;
using M2Core.UI;
using Integration;

namespace UI
{
    // Renaming a build in the builds panel, two ways:
    //  - in place: move the single input field into the build's row and type
    //  - via menu: open the candidate context menu and pick one or "Type a name...",
    //    which opens the host's text dialog
    // Either way the name ends up in BuildLibrary.Rename; this class only draws and collects the text.
    internal sealed class BuildsRenameFlow
    {
        private readonly BuildLibrary _library;
        private Transform _home;
        private InputField _field;
        /// <summary>
        /// Not null exactly while the field sits in a build's row.
        /// </summary>
        private SavedBuild _typing;
        /// <summary>
        /// Graphics under the field, hidden while typing and shown again by End.
        /// </summary>
        private Graphic[] _covered;
        private NameRequest _request;

        private UiMenuStyle _menuStyle;

        // The frame on which the field was left with ESC, so <see cref="Cancel"/> can still claim that key.
        private int _escapedFrame = -1;

        public BuildsRenameFlow(BuildLibrary library)
        {
            _library = library;
        }

        public bool IsTyping => _typing != null;
        public InputField Field => _field;

        // One field, parked under the panel and moved into the row being renamed.
        public void Build(Transform home, TalentUiLayout layout)
        {
            _home = home;
            var theme = TalentUiTheme.Default;
            _menuStyle = new UiMenuStyle
            {
                Background = UiSprites.Get("text_field"),
                BackgroundColor = theme.HoverTooltipBackground,
                HighlightColor = theme.SuggestionSelected,
                DisabledTextColor = theme.StatsZeroTextColor,
                FontSize = layout.StatsPanelRowFontSize,
                RowHeight = layout.StatsPanelRowHeight,
                PaddingY = layout.BuildsPanelRowPaddingX,
                PaddingX = 2f * layout.BuildsPanelRowPaddingX
            };

            _field = UiInput.Create(home, UiPlacement.Stretch(0f, 0f, 0f, 0f),
                style: UiInput.DefaultText
                    .WithSize(layout.StatsPanelRowFontSize)
                    .WithAlignment(TextAnchor.MiddleLeft));
            _field.gameObject.name = "Builds_RenameField";

            // Center the text vertically in the row.
            float textInset = Mathf.Max(0f,
                (layout.StatsPanelRowHeight - layout.BuildsPanelRenameTextHeight) * 0.5f);
            foreach (var graphic in new Graphic[] { _field.textComponent, _field.placeholder })
            {
                if (graphic == null) continue;
                var rect = graphic.rectTransform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = new Vector2(layout.BuildsPanelRenameTextPaddingX, textInset);
                rect.offsetMax = new Vector2(-layout.BuildsPanelRenameTextPaddingX, -textInset);
            }
            _field.lineType = InputField.LineType.SingleLine;
            // The same 40-character limit as the dialog request below.
            _field.characterLimit = 40;
            _field.onEndEdit.AddListener(OnFieldEnded);
            _field.gameObject.SetActive(false);
        }

        // Put the field in the row and let it have the text.
        public void StartTyping(SavedBuild build, RectTransform row, params Graphic[] covered)
        {
            // Any earlier typing and any pending dialog are ended first, even when this call is
            // then refused, so only one rename is ever live.
            End();
            CancelRequest();
            if (build == null || row == null || _field == null) return;

            _typing = build;
            _covered = covered;
            SetCovered(false);
            _field.transform.SetParent(row, false);
            UiPlacement.Stretch(0f, 0f, 0f, 0f).ApplyTo((RectTransform)_field.transform);
            _field.gameObject.SetActive(true);

            _field.text = build.Name;
            // If the user clears the text, the old name shows as the placeholder.
            if (_field.placeholder is Text t) t.text = build.Name;
            // Select and then activate, so the field takes keyboard focus at once.
            _field.Select();
            _field.ActivateInputField();
        }

        // True if the key meant the renaming, so the host's ESC handler swallows it. False
        // means the panel is in charge and can close.
        public bool Cancel()
        {
            if (_typing != null)
            {
                End();
                return true;
            }
            // The field may already have been left with ESC on this very frame; claim that
            // frame too, so the same key doesn't also close the panel.
            return _escapedFrame == Time.frameCount;
        }

        // Hides the field again; a no-op when nothing is being typed.
        public void End()
        {
            if (_typing == null) return;
            // Cleared first. OnFieldEnded returns when _typing is null, so an end-edit callback
            // raised while the field is hidden renames nothing.
            _typing = null;
            SetCovered(true);
            _covered = null;

            if (_field == null) return;
            if (_field.isFocused) _field.DeactivateInputField();
            // Goes back under home, where Build created it, ready for the next row.
            _field.transform.SetParent(_home, false);
            _field.gameObject.SetActive(false);
        }

        private void OnFieldEnded(string text)
        {
            // Captured because End clears _typing.
            var build = _typing;
            if (build == null) return;
            // Read before End changes the field. An ESC records its frame so Cancel can claim the
            // same key.
            bool aborted = _field.wasCanceled;
            if (aborted) _escapedFrame = Time.frameCount;
            End();
            // Only a submitted edit renames; a cancelled one is dropped.
            if (!aborted) Give(build, text);
        }

        private void SetCovered(bool shown)
        {
            if (_covered == null) return;
            foreach (var graphic in _covered)
                if (graphic != null) graphic.enabled = shown;
        }

        public void OpenNameMenu(SavedBuild build, ResolvedBuild resolved, int maxKeystones,
            RectTransform anchor, Action typeInField)
        {
            if (build == null || anchor == null) return;

            var items = new List<UiMenuItem>();
            foreach (var choice in BuildNameService.RenameChoices(resolved, _library, build, maxKeystones))
            {
                string name = choice;
                // Each choice is passed through BuildNameService.Unique before renaming.
                items.Add(new UiMenuItem(name, () => Pick(build, name), true));
            }
            items.Add(new UiMenuItem(TalentLocalization.T("tt_ui_builds_type_name"), () =>
            {
                // If the dialog is refused, the caller's fallback puts the field into the row.
                if (!RequestTyped(build)) typeInField?.Invoke();
            }, true));
            UiContextMenu.Open(items, anchor, _menuStyle);
        }

        public void CloseNameMenu() => UiContextMenu.Close();

        private void Pick(SavedBuild build, string name)
        {
            // An empty choice is ignored.
            if (string.IsNullOrEmpty(name)) return;
            _library.Rename(build, BuildNameService.Unique(name, _library, build));
        }

        // The host may not have a dialog. Then the request is refused and the caller falls
        // back to typing into the row's field.
        private bool RequestTyped(SavedBuild build)
        {
            // Any earlier pending request is dropped before a new one starts.
            CancelRequest();
            if (build == null) return false;

            var request = new NameRequest(this, build);
            if (!ValheimTextDialog.Request(request, TalentLocalization.T("tt_ui_builds_rename"), 40)) return false;
            // Stored only once the dialog has accepted it, so OnNameEntered answers only this
            // request.
            _request = request;
            return true;
        }

        // Only one dialog request is kept; this drops the pending one.
        public void CancelRequest()
        {
            if (_request == null) return;
            ValheimTextDialog.Cancel(_request);
            _request = null;
        }

        private void OnNameEntered(NameRequest request, string text)
        {
            if (!ReferenceEquals(request, _request)) return; // cancelled or superseded
            _request = null;
            Give(request.Build, text);
        }

        private void Give(SavedBuild build, string text)
        {
            string clean = BuildShareText.CleanName(text);
            // Nothing changes when the cleaned name is empty or the same as the current one.
            if (clean.Length > 0 && clean != build.Name)
                _library.Rename(build, clean);
        }

        private sealed class NameRequest : TextReceiver
        {
            private readonly BuildsRenameFlow _flow;
            public readonly SavedBuild Build;

            public NameRequest(BuildsRenameFlow flow, SavedBuild build)
            {
                _flow = flow;
                Build = build;
            }

            /// <summary>
            /// A null name is offered to the dialog as empty text.
            /// </summary>
            public string GetText() => Build.Name ?? "";
            public void SetText(string text) => _flow.OnNameEntered(this, text);
        }
    }
}
