/*
 * Shows the saved builds of a BuildLibrary in a side panel and lets the player save the current
 * tree, paste or copy a build as share text, rename, delete and plan one, by mouse, Ctrl shortcuts
 * or gamepad. Build must run first: it creates the whole UI tree, subscribes to the library's
 * Changed event and leaves the panel hidden until SetVisible(true). A cursor in _nav, the selected
 * build, a cache of decoded codes and the current message key are the shared state. Every cursor
 * or library change goes through OnCursorMoved, which moves the selection, asks for or releases a
 * preview, and redraws highlight, button state, layout and cursor in that order. The panel never
 * changes the tree itself: planning, previewing, confirming and key hints are raised as events for
 * its owner.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.Builds;
using Integration;
using M2Core.UI;
using M2Core.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace UI
{
    // One of the Tree's side panels: the saved builds, with the top row of actions and the list they act on.
    internal sealed class BuildsPanelView
    {
        public GameObject Root => _root;
        public bool IsVisible => _root != null && _root.activeSelf;
        /// <summary>
        /// Raised when the selection lands on a build whose code resolved against the current tree;
        /// the panel then counts the preview as on until PreviewHidden.
        /// </summary>
        public event Action<ResolvedBuild> PreviewRequested;
        /// <summary>
        /// Raised only while a preview is on, so it never fires twice in a row.
        /// </summary>
        public event Action PreviewHidden;
        /// <summary>
        /// Raised by PlanSelected with the resolved build, only after CanPlanSelected has passed.
        /// </summary>
        public event Action<ResolvedBuild> ApplyRequested;
        /// <summary>
        /// Carries the question text and the action to run if the player agrees; deleting happens
        /// only through that action.
        /// </summary>
        public event Action<string, Action> ConfirmRequested;
        /// <summary>
        /// Carries the caption of the action the cursor would trigger, null when that button cannot
        /// be pressed, and whether the cursor is in the button block.
        /// </summary>
        public event Action<string, bool> KeysChanged;

        /// <summary>
        /// Zero before Build has run or when there is no library.
        /// </summary>
        public int Count
        {
            get
            {
                BuildLibrary lib = _library;
                return lib == null ? 0 : lib.Builds.Count;
            }
        }
        /// <summary>
        /// -1 when nothing is selected or the selected build is no longer in the library.
        /// </summary>
        public int SelectedIndex => IndexOf(_selected);
        public bool IsRenaming => _rename != null && _rename.IsTyping;
        public InputField RenameField => _rename?.Field;

        /// <summary>
        /// Must be called once before the other members; the library is dereferenced here without a
        /// check, so it must not be null.
        /// </summary>
        public void Build(RectTransform panelRect, TalentUiLayout layout, BuildLibrary library)
        {
            _layout = layout;
            _library = library;

            _root = new GameObject("BuildsPanelView", typeof(RectTransform));
            _root.transform.SetParent(panelRect, false);
            TalentUiTheme theme = TalentUiTheme.Default;
            _rootRt = (RectTransform)_root.transform;
            _rootRt.anchorMin = TopLeft;
            _rootRt.anchorMax = TopLeft;
            _rootRt.pivot = TopLeft;
            // Pinned by its top-left corner to the top-left of the tree's content area.
            _rootRt.anchoredPosition = new Vector2(layout.TreeContentInsetMin.x, layout.TreeContentInsetMax.y);

            Image background = _root.AddComponent<Image>();
            background.sprite = UiSprites.Get("text_field");
            background.type = Image.Type.Sliced;
            background.color = theme.HoverTooltipBackground;

            _title = MakeText("Builds_Title", layout.StatsPanelTitleFontSize, UiTheme.Colors.Orange);
            _titleSep = MakeSeparator("Builds_Sep");
            _listSep = MakeSeparator("Builds_ListSep");

            // Top-row cells and block buttons report only their index; the panel decides what each
            // index does.
            _buttons = new BuildsPanelButtons(layout, _root.transform)
            {
                TopClicked = OnTopClicked,
                BlockClicked = OnBlockClicked
            };

            // Row spacing is set to the layout's value because ScrollToListRow computes row
            // positions from row height plus that spacing.
            _list = UiScroll.Create(_root.transform, UiPlacement.Stretch(0f, 0f, 0f, 0f), UiScrollOptions.VerticalOnly);
            _list.gameObject.name = "Builds_List";
            _list.movementType = ScrollRect.MovementType.Clamped;
            VerticalLayoutGroup group = _list.content.GetComponent<VerticalLayoutGroup>();
            if (group != null) group.spacing = layout.StatsPanelRowSpacing;
            _rows = new BuildsListRows(layout, _list.content) { BuildClicked = OnBuildClicked };

            _status = MakeText("Builds_Status", layout.StatsPanelRowFontSize, Color.white);
            // Lets a long message run past a single row; Relayout then grows the status to its
            // preferred height.
            _status.verticalOverflow = VerticalWrapMode.Overflow;

            // Uses the current EventSystem's drag threshold, or 10 pixels when there is none,
            // together with the 0.3 second window for double clicks.
            int pixelDragThreshold = (int)(EventSystem.current != null ? EventSystem.current.pixelDragThreshold : DefaultDragThreshold);
            _doubleClick = new DoubleClickGate(DoubleClickSeconds, pixelDragThreshold);

            _rename = new BuildsRenameFlow(library);
            _rename.Build(_root.transform, layout);

            _library.Changed += OnLibraryChanged;
            // The panel is not active yet, so this only sets the title and button texts and stops
            // before rebuilding rows.
            ApplyLocalization();
            _root.SetActive(false);
        }

        /// <summary>
        /// Hiding drops everything transient: the button cursor, the rename menu, typing and
        /// pending request, the preview, the message and a half-made double click.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (_root == null) return;
            if (!visible)
            {
                _buttons.ShowCursor(_nav, false);
                _rename.CloseNameMenu();
                _rename.End();
                _rename.CancelRequest();
                HidePreview();
                _messageKey = null;
                _doubleClick.Clear();
                _root.SetActive(false);
                return;
            }
            // Showing an already open panel does nothing, so the cursor is not moved back.
            if (_root.activeSelf) return;
            _root.SetActive(true);
            _readings.Clear();   // the tree may have changed since the panel was last open
            RebuildRows();
            int first = IndexOf(_selected);
            // The cursor opens on the selected build if it is still listed, else on the first
            // build; with an empty library the index stays -1.
            if (first < 0 && Count > 0) first = 0;
            _nav.Reset(Count, first);
            // Opening forces the preview to be asked for again even when the selection did not
            // change, since hiding released it.
            OnCursorMoved(opening: true);
            ScrollToCursor();
        }

        /// <summary>
        /// Works only while visible; re-evaluates buttons and the status line, relays out only if
        /// the text changed, and re-sends the key caption.
        /// </summary>
        public void Refresh(TalentRuntime rt)
        {
            if (rt == null || !IsVisible) return;
            ShowStatus();
            ShowCursor();
        }

        public void ApplyLocalization()
        {
            if (_root == null) return;

            _title.text = TalentLocalization.T("tt_ui_builds");
            _buttons.ApplyLocalization();
            // Rows and layout are only rebuilt while visible; opening the panel rebuilds them
            // anyway.
            if (!IsVisible) return;
            RebuildRows();
            Redraw();
        }

        // A sentence for the line below the buttons, where the result of an action goes to be read.
        private void ShowMessage(string localizationKey) => SetMessage(localizationKey, false);

        // Said in the colour every refusal is said in.
        private void ShowRefusal(string localizationKey) => SetMessage(localizationKey, true);

        private void SetMessage(string localizationKey, bool refuses)
        {
            // A null or empty key clears the line, and a cleared line always drops the refusal
            // colour.
            _messageKey = string.IsNullOrEmpty(localizationKey) ? null : localizationKey;
            _messageRefuses = refuses && _messageKey != null;
            ShowStatus();
        }

        // Ctrl + C copies the selected build to the clipboard, Ctrl + V pastes one from it;
        // never while a text field has focus.
        public void Tick()
        {
            if (!IsVisible) return;
            if (!ZInput.GetKey(KeyCode.LeftControl, true) && !ZInput.GetKey(KeyCode.RightControl, true)) return;
            bool copy = ZInput.GetKeyDown(KeyCode.C, true);
            // Copy wins when both C and V go down in the same frame; the typing check runs only
            // once a shortcut was actually pressed.
            bool paste = !copy && ZInput.GetKeyDown(KeyCode.V, true);
            if (!copy && !paste) return;
            if (IsTyping()) return;
            if (copy) CopySelected();
            else PasteFromClipboard();
        }

        // Gamepad navigation; never with a name being typed.
        public void TickGamepad()
        {
            if (!IsVisible || _rename.IsTyping) return;
            // One step per frame at most, checked down, up, right, left; the first pressed
            // direction wins.
            if (ZInput.GetButtonDown("JoyLStickDown") || ZInput.GetButtonDown("JoyDPadDown")) { Step(0, 1); return; }
            if (ZInput.GetButtonDown("JoyLStickUp") || ZInput.GetButtonDown("JoyDPadUp")) { Step(0, -1); return; }
            if (ZInput.GetButtonDown("JoyLStickRight") || ZInput.GetButtonDown("JoyDPadRight")) { Step(1, 0); return; }
            if (ZInput.GetButtonDown("JoyLStickLeft") || ZInput.GetButtonDown("JoyDPadLeft")) { Step(-1, 0); return; }
            if (ZInput.GetButtonDown("JoyButtonA"))
            {
                // The press is cleared before acting on it.
                ZInput.ResetButtonStatus("JoyButtonA");
                Activate();
            }
        }

        /// <summary>
        /// Nothing happens, not even rumble, when the navigation reports that the cursor could not
        /// move; inside the button block only the cursor is redrawn, since no build changed.
        /// </summary>
        private void Step(int dx, int dy)
        {
            if (!_nav.Step(dx, dy)) return;
            if (_nav.InButtons) ShowCursor();
            else OnCursorMoved();
            ScrollToCursor();
            if (GamepadRumble.instance != null) GamepadRumble.instance.PlayGlobalSelectVibration();
        }

        private void Activate()
        {
            // In the block or the top row the button under the cursor is pressed; on a build row
            // Enter is asked of the navigation and the cursor is redrawn only if it accepted.
            if (_nav.InButtons) _buttons.PressBlock(_nav.Button);
            else if (_nav.OnTopRow) _buttons.PressTop(_nav.TopCell);
            else if (_nav.Enter()) ShowCursor();
        }

        /// <summary>
        /// Returns false when hidden or when the navigation had nothing to step back from, so the
        /// caller can handle Back itself.
        /// </summary>
        public bool Back()
        {
            if (!IsVisible || !_nav.Back()) return false;
            ShowCursor();
            return true;
        }

        /// <summary>
        /// Typing is cancelled even with the panel hidden; anything else the rename flow holds is
        /// cancelled only while the panel is visible. The result says whether something was
        /// cancelled.
        /// </summary>
        public bool CancelRename() =>
            _rename != null && (_rename.IsTyping ? _rename.Cancel() : (IsVisible && _rename.Cancel()));

        private void OnBuildClicked(int index, Vector2 point)
        {
            // Clicks are ignored while a text dialog is open; a click that completes a double
            // click plans the build instead of arming the gate again.
            if (ValheimTextDialog.IsOpen || TakeDoubleClick(point)) return;
            Select(index);
            _doubleClick.Arm(index, Time.unscaledTime, point.x, point.y);
        }

        private bool TakeDoubleClick(Vector2 point)
        {
            // The gate answers with the build index from the first click, or a negative number
            // when this click does not complete a double click.
            int build = _doubleClick.Complete(Time.unscaledTime, point.x, point.y);
            if (build < 0) return false;
            Select(build);
            PlanSelected();
            return true;
        }

        private void OnTopClicked(int cell)
        {
            if (ValheimTextDialog.IsOpen) return;
            // Cell 0 saves; any other cell pastes.
            if (cell == 0) SaveCurrent();
            else PasteFromClipboard();
        }

        private void OnBlockClicked(int button)
        {
            if (ValheimTextDialog.IsOpen) return;
            // Block buttons 0 to 3 plan, copy, rename and delete; any other index does nothing.
            switch (button)
            {
                case 0: PlanSelected(); break;
                case 1: CopySelected(); break;
                case 2: StartRename(); break;
                case 3: DeleteSelected(); break;
            }
        }

        public void Select(int index)
        {
            _nav.SelectBuild(index);
            OnCursorMoved();
            ScrollToCursor();
        }

        /// <summary>
        /// Saves the talents now learned as a new build, refusing without a message when
        /// BuildStatus.CanSave rejects their count.
        /// </summary>
        public void SaveCurrent()
        {
            ClearTransient();
            Player player = Player.m_localPlayer;
            if (player == null || _library == null) return;
            List<BuildEntry> entries = BuildResolver.FromRuntime(TalentRuntimeService.Get(player));
            if (!BuildStatus.CanSave(entries.Count)) return;
            string name = BuildNameService.NewName(BuildResolver.Resolve(player, entries), _library);
            SavedBuild build = _library.Add(name, BuildCode.Encode(entries));
            Select(IndexOf(build));
            // With mouse and keyboard the new build goes straight into renaming; on gamepad it
            // keeps its generated name.
            if (!ZInput.IsGamepadActive()) StartRename();
        }

        public void PasteFromClipboard()
        {
            ClearTransient();
            if (_library == null) return;
            string code = GUIUtility.systemCopyBuffer;
            // Logs the clipboard's length only, never its content.
            TalentTree.Plugin.Log?.LogInfo($"[Builds] Paste: {code?.Length ?? 0} chars on the clipboard.");
            // The clipboard may hold a bare build code or a shared text with a name around it.
            BuildCodeError parsed = BuildShareText.TryParse(code, out string name, out string buildCode);
            BuildsPanelView.Reading reading;
            if (parsed != BuildCodeError.None)
            {
                // A share text that does not parse is turned into a reading with zero ranks so it
                // is refused the same way as a bad code.
                reading = new BuildsPanelView.Reading { Kind = BuildStatus.Read(parsed, 0) };
            }
            else
            {
                reading = ReadCode(buildCode, Player.m_localPlayer, out parsed);
            }
            if (reading.Kind != BuildReading.Ok)
            {
                TalentTree.Plugin.Log?.LogInfo($"[Builds] Paste refused: {(parsed != BuildCodeError.None ? parsed.ToString() : "nothing of the code fits today's tree")}.");
                // Only the part before the first dash is logged, and nothing when no code came out
                // of the parse.
                TalentTree.Plugin.Log?.LogInfo($"[Builds] Read header: ver={buildCode?.Split('-')[0]}");
                ShowRefusal(MessageFor(reading.Kind));
                return;
            }
            // A pasted text without a name gets one generated from the resolved build.
            if (string.IsNullOrEmpty(name)) name = BuildNameService.NewName(reading.Build, _library);
            // Stored before the build is added, so anything reading the new build's row finds it
            // already decoded.
            _readings[buildCode] = reading;
            SavedBuild build = _library.Add(name, buildCode);
            Select(IndexOf(build));
        }

        public void CopySelected()
        {
            ClearTransient();
            if (_selected == null) return;
            // The share text holds both name and code, so pasting it back restores the name too.
            GUIUtility.systemCopyBuffer = BuildShareText.Compose(_selected.Name, _selected.Code);
            ShowMessage("tt_ui_builds_copied");
        }

        public void StartRename()
        {
            ClearTransient();
            // Any typing or pending rename request is ended first, so only one rename is ever
            // under way.
            _rename.End();
            _rename.CancelRequest();
            if (_selected == null) return;
            // On gamepad a name menu opens next to block button 2 with the decoded build, which
            // may be null, and falls back to StartFieldRename when asked; otherwise typing starts
            // in the row.
            if (ZInput.IsGamepadActive())
                _rename.OpenNameMenu(_selected, Read(_selected)?.Build, _layout.BuildsPanelNameKeystones,
                    _buttons.BlockRect(2), StartFieldRename);
            else StartFieldRename();
        }

        private void StartFieldRename()
        {
            // Needs the selected build's row; the row is scrolled into view first so the field
            // lies over a visible row.
            int index = IndexOf(_selected);
            RectTransform row = _rows.BuildRow(index);
            if (row == null) return;
            ScrollToListRow(index);
            _rename.StartTyping(_selected, row, _rows.BuildTexts(index));
        }

        public void DeleteSelected()
        {
            ClearTransient();
            // The build is captured now, so the confirmation acts on it even if the selection
            // moves while the question is open. Without a ConfirmRequested listener nothing is
            // deleted.
            SavedBuild selected = _selected;
            if (selected == null || _library == null) return;
            ConfirmRequested?.Invoke(
                TalentLocalization.Format("tt_ui_builds_delete_confirm", selected.Name),
                () => Delete(selected));
        }

        private void Delete(SavedBuild build)
        {
            if (IndexOf(build) < 0) return;   // gone some other way while the question was being read
            _library.Remove(build);
        }

        public void PlanSelected()
        {
            ClearTransient();
            // Plans only when the same check that greys the plan button passes.
            if (CanPlanSelected(out ResolvedBuild build)) ApplyRequested?.Invoke(build);
        }

        private void OnCursorMoved(bool opening = false)
        {
            // The build under the cursor, null when the cursor is on no build.
            SavedBuild previous = BuildAt(_nav.Build);
            bool moved = previous != _selected;
            // A changed selection clears the message, follows the new build and updates the
            // preview; opening does the same without a change.
            if (moved) _messageKey = null;          // what it said was about the build that is no longer there
            if (moved || opening)
            {
                _selected = previous;
                FollowSelection();
            }
            Redraw();
        }

        private void FollowSelection()
        {
            // Only builds whose code resolved are previewed; anything else releases the preview.
            Reading reading = Read(_selected);
            if (reading?.Build == null)
            {
                HidePreview();
                return;
            }
            _previewOn = true;
            PreviewRequested?.Invoke(reading.Build);
        }

        private void HidePreview()
        {
            if (!_previewOn) return;
            _previewOn = false;
            PreviewHidden?.Invoke();
        }

        /// <summary>
        /// The navigation is given the new count and where the selected build now sits, -1 if it
        /// was removed, and the selection then follows whatever build the cursor lands on.
        /// </summary>
        private void OnLibraryChanged()
        {
            if (!IsVisible) return;
            RebuildRows();
            _nav.Follow(Count, IndexOf(_selected));
            OnCursorMoved();
            ScrollToCursor();
        }

        private void ClearTransient()
        {
            // Every action starts by wiping the result of the previous one, so the line only ever
            // speaks of the latest action; nothing is redrawn when the line is already empty.
            if (_messageKey != null) ShowMessage(null);
        }

        /// <summary>
        /// Order matters: the status text decides the layout, and the cursor caption reads the
        /// interactability UpdateState just set.
        /// </summary>
        private void Redraw()
        {
            _rows.Highlight(IndexOf(_selected));
            UpdateState();
            Relayout();
            ShowCursor();
        }

        private void ShowCursor()
        {
            _buttons.ShowCursor(_nav, ZInput.IsGamepadActive());
            KeysChanged?.Invoke(MainActionCaption(), _nav.InButtons);
        }

        private string MainActionCaption()
        {
            if (_nav.InButtons) return _buttons.CanPressBlock(_nav.Button) ? _buttons.BlockCaption(_nav.Button) : null;
            if (_nav.OnTopRow) return _buttons.CanPressTop(_nav.TopCell) ? _buttons.TopCaption(_nav.TopCell) : null;
            // On a build row the caption is the general actions label rather than one button's.
            return TalentLocalization.T("tt_ui_builds_actions");
        }

        /// <summary>
        /// Each row shows the build's name and point cost, or a dash when its code did not resolve;
        /// codes not yet cached are decoded here.
        /// </summary>
        private void RebuildRows()
        {
            IReadOnlyList<SavedBuild> builds = _library.Builds;
            _rows.SetBuildCount(builds.Count);
            for (int i = 0; i < builds.Count; i++)
            {
                Reading reading = Read(builds[i]);
                string cost = reading?.Build != null
                    ? TalentLocalization.Format("tt_ui_builds_points", reading.Points) : "–";
                _rows.FillBuild(i, builds[i].Name, cost);
            }
        }

        private void ShowStatus()
        {
            // Relays out only when the status text changed.
            if (UpdateState()) Relayout();
        }

        // The buttons' interactability off the state the panel is in, and the line under them.
        private bool UpdateState()
        {
            if (_status == null) return false;
            _buttons.SetInteractable(BuildStatus.CanSave(TalentsInTree()), CanPlanSelected(out _), _selected != null);
            if (_messageKey == null) return SetStatus("", Color.white);
            return SetStatus(TalentLocalization.T(_messageKey),
                _messageRefuses ? TalentUiTheme.Default.BuildRefundColor : Color.white);
        }

        // The same gate the plan itself passes.
        private bool CanPlanSelected(out ResolvedBuild build)
        {
            Player player = Player.m_localPlayer;
            Reading reading = Read(_selected);
            build = reading?.Build;
            // With no resolved build the comparison is skipped and its default is passed; a
            // missing reading is reported as such with Ok as its kind.
            BuildDiffResult diff = build == null
                ? default
                : BuildImportService.Compare(player, build);
            return BuildStatus.CanPlan(reading != null, reading?.Kind ?? BuildReading.Ok,
                diff.TalentsToRefund, diff.AllLearned, build != null && PointsFree(player));
        }

        private static int TalentsInTree()
        {
            Player player = Player.m_localPlayer;
            // Zero when there is no local player.
            return player != null ? BuildResolver.FromRuntime(TalentRuntimeService.Get(player)).Count : 0;
        }

        /// <summary>
        /// Points count as free when available points plus the cost of the pending draft is above
        /// zero; for example 0 available with 3 pending gives 3, so planning may go ahead.
        /// </summary>
        private static bool PointsFree(Player player) =>
            player != null && TalentPointBudgetService.GetAvailablePoints(player) + TalentDraftService.GetPendingCost(player) > 0;

        private bool SetStatus(string text, Color color)
        {
            _status.color = color;
            // The colour is applied even when the text is unchanged, so a message can switch
            // colour without changing words.
            if (_status.text == text) return false;
            _status.text = text;
            return true;
        }

        /// <summary>
        /// Stacks the parts from the top down: title, separator, top row, then the list separator
        /// and list only when there are builds, the status line only when it has text, and the
        /// button block, finishing with the panel's height.
        /// </summary>
        private void Relayout()
        {
            TalentUiLayout l = _layout;
            float padH = l.StatsPanelPaddingH;
            float rowHeight = l.StatsPanelRowHeight;
            float rowSpacing = l.StatsPanelRowSpacing;
            float sepHeight = l.StatsPanelSepHeight;
            float sepGap = l.StatsPanelSepGap;
            float groupGap = l.StatsPanelGroupGap;

            int rowCount = Count;
            // At least one row is shown even if the layout's maximum is zero or negative. With 5
            // builds and a maximum of 3, 3 rows show and room for the scroll handle is reserved.
            int visibleRows = Mathf.Min(rowCount, Mathf.Max(1, l.BuildsPanelMaxListRows));
            float listReserve = rowCount > visibleRows ? UiScrollOptions.VerticalOnly.HandleSize : 0f;

            float needed = Mathf.Max(_title.preferredWidth, Mathf.Max(_rows.NeededWidth() + listReserve, _buttons.NeededWidth()));
            // The ceiling is never below StatsPanelWidth, so the clamp's range is never inverted.
            float ceiling = Mathf.Max(l.StatsPanelWidth, l.BuildsPanelMaxWidth);
            // Width is the widest part plus padding on both sides, kept between StatsPanelWidth
            // and the ceiling.
            float width = Mathf.Clamp(Mathf.Ceil(needed) + 2f * padH, l.StatsPanelWidth, ceiling);
            float contentWidth = width - 2f * padH;

            _rootRt.sizeDelta = new Vector2(width, _rootRt.sizeDelta.y);
            _rows.Fit(contentWidth - listReserve);

            float padV = l.StatsPanelPaddingV;
            PlaceRow(_title.rectTransform, padV, l.StatsPanelTitleHeight);
            padV += l.StatsPanelTitleHeight + sepGap;
            PlaceRow(_titleSep, padV, sepHeight);
            padV += sepHeight + sepGap;

            _buttons.PlaceTopRow(padV, contentWidth);
            padV += _buttons.TopRowHeight;

            bool hasList = rowCount > 0;
            SetActive(_listSep.gameObject, hasList);
            SetActive(_list.gameObject, hasList);
            if (hasList)
            {
                padV += sepGap;
                PlaceRow(_listSep, padV, sepHeight);
                padV += sepHeight + sepGap;
                // For 3 visible rows of height 20 with spacing 2 the list is 3 × 20 + 2 × 2 = 64
                // high.
                float listHeight = visibleRows * rowHeight + (visibleRows - 1) * rowSpacing;
                PlaceRow((RectTransform)_list.transform, padV, listHeight);
                padV += listHeight;
            }

            bool hasStatus = !string.IsNullOrEmpty(_status.text);
            SetActive(_status.gameObject, hasStatus);
            if (hasStatus)
            {
                padV += groupGap;
                // Placed at one row's height first so its preferred height is measured at the
                // final content width; it then grows to fit wrapped text, never below one row.
                PlaceRow(_status.rectTransform, padV, rowHeight);
                float height = Mathf.Max(rowHeight, Mathf.Ceil(_status.preferredHeight));
                PlaceRow(_status.rectTransform, padV, height);
                padV += height;
            }

            padV += groupGap;
            _buttons.PlaceBlock(padV, contentWidth);
            padV += _buttons.BlockHeight;
            _rootRt.sizeDelta = new Vector2(width, padV + l.StatsPanelPaddingV);
        }

        private void ScrollToCursor()
        {
            if (!_nav.OnTopRow) ScrollToListRow(_nav.Build);
        }

        /// <summary>
        /// Scrolls only as far as needed to show the row. With pitch 22, row 5 spans 110 to 130; at
        /// scroll 0 with a 66 viewport its bottom is below view, so the scroll becomes 130 − 66 =
        /// 64, then is clamped to between 0 and the content height minus the viewport.
        /// </summary>
        private void ScrollToListRow(int index)
        {
            if (_list == null || index < 0 || !IsVisible) return;
            if (!_list.gameObject.activeInHierarchy) return;
            RectTransform content = _list.content;
            // The list may have changed since it was last laid out.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            float viewport = _list.viewport.rect.height;
            float pitch = _layout.StatsPanelRowHeight + _layout.StatsPanelRowSpacing;
            float top = index * pitch;
            float bottom = top + _layout.StatsPanelRowHeight;
            float y = content.anchoredPosition.y;
            if (top < y) y = top;
            else if (bottom > y + viewport) y = bottom - viewport;
            y = Mathf.Clamp(y, 0f, Mathf.Max(0f, content.rect.height - viewport));
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
        }

        // Readings are cached by code: decoding it again is not free.
        private Reading Read(SavedBuild build)
        {
            // Unreadable codes are cached too, so a bad code is not decoded on every redraw; with
            // no local player nothing is cached and the read is tried again later.
            if (build == null || build.Code == null) return null;
            if (_readings.TryGetValue(build.Code, out Reading known)) return known;
            Player player = Player.m_localPlayer;
            if (player == null) return null;
            Reading reading = ReadCode(build.Code, player, out _);
            _readings[build.Code] = reading;
            return reading;
        }

        // A code read against the tree: what is wrong with it, and what a build from it would come to.
        private static Reading ReadCode(string code, Player player, out BuildCodeError error)
        {
            // Resolves only a code that decoded, and sets the build and points only when the
            // reading is Ok.
            error = BuildCode.TryDecode(code, out List<BuildEntry> entries);
            ResolvedBuild build = error == BuildCodeError.None ? BuildResolver.Resolve(player, entries) : null;
            // The kind comes from the decode error together with how many ranks resolved, zero
            // when nothing was decoded.
            Reading reading = new Reading { Kind = BuildStatus.Read(error, build?.Ranks.Count ?? 0) };
            if (reading.Kind != BuildReading.Ok) return reading;
            reading.Build = build;
            foreach (KeyValuePair<string, int> rank in build.Ranks)
            {
                // Each rank's count times its cost per rank; for example two ranks at cost 1 and
                // one rank at cost 3 give 5 points.
                reading.Points += rank.Value * BuildImportService.CostPerRank(rank.Key);
            }
            return reading;
        }

        /// <summary>
        /// OtherVersion gets its own message; every other refusal gets the invalid-code one.
        /// </summary>
        private static string MessageFor(BuildReading reading) =>
            reading == BuildReading.OtherVersion ? "tt_ui_builds_other_version" : "tt_ui_builds_invalid_code";

        // Whether any text field, the game's chat or console included, has the keyboard.
        private bool IsTyping()
        {
            if (_rename.IsTyping) return true;
            if (Console.IsVisible()) return true;
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null) return false;
            InputField legacy = selected.GetComponent<InputField>();
            if (legacy != null && legacy.isFocused) return true;
            TMP_InputField tmp = selected.GetComponent<TMP_InputField>();
            return tmp != null && tmp.isFocused;
        }

        private SavedBuild BuildAt(int index) =>
            _library != null && index >= 0 && index < _library.Builds.Count ? _library.Builds[index] : null;

        /// <summary>
        /// Compared by reference, so two builds with the same name and code are told apart.
        /// </summary>
        private int IndexOf(SavedBuild build)
        {
            if (build == null || _library == null) return -1;
            IReadOnlyList<SavedBuild> builds = _library.Builds;
            for (int i = 0; i < builds.Count; i++) if (ReferenceEquals(builds[i], build)) return i;
            return -1;
        }

        /// <summary>
        /// Stretches across the panel inside the horizontal padding; y is measured down from the
        /// top, so the top edge sits at −y and the bottom at −(y + height).
        /// </summary>
        private void PlaceRow(RectTransform rt, float y, float height)
        {
            float padH = _layout.StatsPanelPaddingH;
            rt.anchorMin = TopLeft;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.offsetMin = new Vector2(padH, -(y + height));
            rt.offsetMax = new Vector2(-padH, -y);
        }

        private Text MakeText(string name, int fontSize, Color color)
        {
            Text text = UiText.Create(_root.transform, "", UiPlacement.Stretch(0f, 0f, 0f, 0f),
                UiTextStyle.Body.WithSize(fontSize).WithColor(color).WithAlignment(TextAnchor.MiddleLeft), false);
            text.gameObject.name = name;
            // Texts do not catch clicks, so these never block the list or the buttons.
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            return text;
        }

        private RectTransform MakeSeparator(string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(_root.transform, false);
            Image image = go.GetComponent<Image>();
            image.color = TalentUiTheme.Default.PanelSeparatorColor;
            image.raycastTarget = false;
            return (RectTransform)go.transform;
        }

        private static void SetActive(GameObject go, bool active)
        {
            // Touches the object only when its state really changes.
            if (go.activeSelf != active) go.SetActive(active);
        }

        private const float DoubleClickSeconds = 0.3f;
        private const int DefaultDragThreshold = 10;

        private static readonly Vector2 TopLeft = new Vector2(0f, 1f);

        private readonly BuildsListNavigation _nav = new BuildsListNavigation();
        /// <summary>
        /// Keyed by code with ordinal comparison and cleared whenever the panel opens.
        /// </summary>
        private readonly Dictionary<string, Reading> _readings = new Dictionary<string, Reading>(StringComparer.Ordinal);

        // What a code resolved to, and what a build from it would come to.
        private sealed class Reading
        {
            /// <summary>
            /// Build and Points are filled only when Kind is Ok; otherwise Build stays null and
            /// Points stays zero.
            /// </summary>
            public BuildReading Kind;
            public ResolvedBuild Build;
            public int Points;
        }

        private GameObject _root;
        private RectTransform _rootRt;
        private TalentUiLayout _layout;
        private BuildLibrary _library;
        private BuildsRenameFlow _rename;
        private Text _title;
        private RectTransform _titleSep;
        private RectTransform _listSep;
        private Text _status;
        private ScrollRect _list;
        private BuildsListRows _rows;
        private BuildsPanelButtons _buttons;
        private SavedBuild _selected;
        private bool _previewOn;               // the Tree's been asked to preview a build, and has not been told to let go
        private string _messageKey;   // what the line below the buttons says once something ran
        private bool _messageRefuses; // said in the colour every refusal is said in

        /// <summary>
        /// Remembers the first click of a possible double click until it completes or the panel is
        /// hidden.
        /// </summary>
        private DoubleClickGate _doubleClick;
    }
}
