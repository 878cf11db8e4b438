/*
 * Builds, opens and drives the talent window as static state placed under Jotunn's CustomGUIFront.
 * EnsureBuilt creates the view once. It then sets up the node tree, paths, stats panel, tooltip,
 * confirm dialog, search and gamepad controllers, and wires their events to the hover and
 * selection controllers. Toggle, or the deferred path in Tick, shows or hides the root and runs
 * OnOpened or OnClosed. While the window is open, Tick passes Escape and B through the modal
 * layers, advances the sub-controllers and calls Refresh when the gamepad mode flips. Refresh
 * copies the local player's runtime state into the points text, tree, paths and stats panel, and
 * it uses _tree and _paths without null checks, so BuildUI must have succeeded first.
 */
using BepInEx.Logging;
using Core;
using Integration;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public static class TalentWindow
    {
        /// <summary>
        /// The built window. A non-null _view whose Root has been destroyed counts as unbuilt, and
        /// both EnsureBuilt and Tick clear it.
        /// </summary>
        private static TalentWindowView _view;
        private static TalentTreeView _tree;
        private static TalentTreePathView _paths;
        private static TalentHoverTooltip _hoverTooltip;
        private static StatsPanelView _statsPanel;
        private static TalentApplyConfirmDialog _applyConfirmDialog;
        private static TalentSearchController _search;
        private static SectorLabelTracker _sectorTracker;
        /// <summary>
        /// Maps node id to its RectTransform, read from the tree after layout. Centering, tooltip
        /// anchoring, paths, sector labels and gamepad navigation all share it, and GetCenterTarget
        /// refills it from the tree if it is null.
        /// </summary>
        private static Dictionary<string, RectTransform> _nodeRects;

        /// <summary>
        /// Both are created together in BuildUI. The selection controller receives the hover
        /// controller plus callbacks into this class for preview, centering and refresh.
        /// </summary>
        private static TalentWindowHoverController _hover;
        private static TalentWindowSelectionController _selection;

        /// <summary>
        /// Priority of the talent window's own gamepad UI group.
        /// </summary>
        private const int WindowGroupPriority = 5;

        /// <summary>
        /// Holds a UIGroupHandler at WindowGroupPriority. Tick keeps this object active only while
        /// a gamepad is active, and keeps the search hint active only in exclusive gamepad mode.
        /// </summary>
        private static GameObject _gamepadGroup;
        private static GameObject _searchHint;
        private static TalentWindowGamepadController _gamepad;

        /// <summary>
        /// BindGamepad binds once per built UI, and BuildUI resets this flag for a new view.
        /// _gamepadWasActive stores the last seen gamepad state so Tick refreshes once per mode
        /// change.
        /// </summary>
        private static bool _gamepadBound;
        private static bool _gamepadWasActive;

        /// <summary>
        /// The UI element that was selected when the window opened; restored a couple of
        /// frames after the window closes.
        /// </summary>
        private static GameObject _selectedBeforeOpen;
        /// <summary>
        /// Tick restores the parked selection on the first frame at or after this number. OnClosed
        /// sets it to the current frame plus two.
        /// </summary>
        private static int _reselectAtFrame;

        /// <summary>
        /// ToggleStats flips this flag, OnOpened clears it, and Refresh updates the stats panel
        /// only while it is set.
        /// </summary>
        private static bool _statsOpen;

        /// <summary>
        /// The host survives scene loads, and its runner's Tick delegate is this class's Tick.
        /// </summary>
        private static GameObject _updaterHost;
        private static UpdateLoopRunner _loop;

        /// <summary>
        /// Both flags are set when the front GUI is not available yet. Tick retries the build and,
        /// if an open was asked for, opens the window once the GUI exists. _loggedGuiNotReady
        /// limits the warning to once until a build goes through.
        /// </summary>
        private static bool _pendingBuild;
        private static bool _pendingOpen;
        private static bool _loggedGuiNotReady;

        private static TalentUiLayout Layout => TalentUiLayout.Default;

        /// <summary>
        /// Uses activeSelf, so a root that is active itself but sits under an inactive parent still
        /// counts as open.
        /// </summary>
        public static bool IsOpen => _view?.Root != null && _view.Root.activeSelf;

        public static void EnsureBuilt()
        {
            // Without a GUIManager nothing is built and the update loop is not started either.
            if (GUIManager.Instance == null) return;
            EnsureUpdateLoop();

            // Unity objects that have been destroyed compare equal to null, so a stale view is
            // dropped here.
            if (_view != null && _view.Root == null)
                _view = null;

            if (GUIManager.CustomGUIFront == null)
            {
                // Tick calls EnsureBuilt again once CustomGUIFront appears.
                _pendingBuild = true;
                return;
            }

            // A root that hangs off a different parent belongs to a front canvas that has since
            // been replaced. It is destroyed and rebuilt under the current one.
            if (_view != null && _view.Root != null && _view.Root.transform.parent != GUIManager.CustomGUIFront.transform)
            {
                UnityEngine.Object.Destroy(_view.Root);
                _view = null;
            }

            if (_view != null) return;

            // Build errors are logged and _view is cleared, so the next EnsureBuilt call tries
            // again.
            try
            {
                BuildUI();
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogError($"Failed building Talent window UI: {ex}");
                _view = null;
            }
        }

        private static void EnsureUpdateLoop()
        {
            if (_loop != null) return;

            _updaterHost = new GameObject("TalentTree_UpdateLoop");
            // DontDestroyOnLoad keeps the loop, and with it the deferred build and open, alive
            // across scene changes.
            UnityEngine.Object.DontDestroyOnLoad(_updaterHost);
            _loop = _updaterHost.AddComponent<UpdateLoopRunner>();
            _loop.Tick = Tick;
        }

        /// <summary>
        /// When the view cannot be built yet, Toggle sets both pending flags so Tick opens the
        /// window once the GUI is ready. Otherwise it flips the root's visibility and keeps
        /// GUIManager input blocking in step with it.
        /// </summary>
        public static void Toggle()
        {
            EnsureBuilt();
            if (_view?.Root == null)
            {
                _pendingBuild = true;
                _pendingOpen = true;
                if (!_loggedGuiNotReady)
                {
                    Jotunn.Logger.LogWarning("Talent window UI is not ready yet (Custom GUI is rebuilding). It will open automatically once available.");
                    _loggedGuiNotReady = true;
                }
                return;
            }
            _loggedGuiNotReady = false;

            bool open = !_view.Root.activeSelf;
            _view.Root.SetActive(open);
            GUIManager.BlockInput(open);

            if (open)
            {
                OnOpened();
            }
            else
            {
                OnClosed();
            }
        }

        private static void EnsureGuiScaler()
        {
            GameObject front = GUIManager.CustomGUIFront;
            if (front == null) return;
            // Adds the scaler at most once per front object.
            if (front.GetComponent<GuiScaler>() != null) return;
            front.AddComponent<GuiScaler>();
        }

        /// <summary>
        /// Order matters here. Nodes must be laid out before GetNodeRects, and those rects feed the
        /// paths, sector tracker and gamepad controller. ResizeWorldToFit uses the layout's
        /// MaxRadius, and ApplyZOrder runs last so the overlays end up above the earlier children.
        /// </summary>
        private static void BuildUI()
        {
            EnsureGuiScaler();

            _view = TalentWindowView.Build();
            _view.ApplyLocalization();

            // The group starts inactive until Tick sees a gamepad. Resetting _gamepadBound lets
            // the new view's buttons be bound on the next open.
            _gamepadGroup = UiFactory.CreateRect("GamepadGroup", _view.Root.transform).gameObject;
            _gamepadGroup.AddComponent<UIGroupHandler>().m_groupPriority = WindowGroupPriority;
            _gamepadGroup.SetActive(false);
            _gamepadBound = false;

            if (_view.CloseButton != null) _view.CloseButton.onClick.AddListener(Toggle);
            if (_view.StatsButton != null) _view.StatsButton.onClick.AddListener(ToggleStats);
            if (_view.ApplyButton != null) _view.ApplyButton.onClick.AddListener(OnApplyClicked);
            if (_view.ResetButton != null) _view.ResetButton.onClick.AddListener(OnResetDraftClicked);

            // The handler reads the static fields when it fires, so it reaches whichever instances
            // are current. It re-translates each component and rebuilds the search index with the
            // new names, but it only refreshes the window while it is open.
            JotunnLocalization.LocalizationUpdated += () =>
            {
                _view?.ApplyLocalization();
                _statsPanel?.ApplyLocalization();
                _sectorTracker?.RefreshLabelText();
                _hoverTooltip?.ApplyLocalization();
                _applyConfirmDialog?.ApplyLocalization();
                if (_search != null) _search.RebuildIndex(TalentRegistry.All);
                if (IsOpen) Refresh();
            };

            // The pinned check is a lambda because _selection is created after the hover
            // controller.
            _hover = new TalentWindowHoverController(
                Layout,
                () => _selection != null && _selection.Pinned,
                id => ShowHoverPreview(id),
                HidePreview);
            _selection = new TalentWindowSelectionController(
                _hover,
                ShowHoverPreview,
                HidePreview,
                CenterOnNode,
                Refresh);

            _tree = new TalentTreeView();
            _tree.Build(_view.NodesRootRt);
            _tree.NodeClicked += _selection.OnNodeClicked;
            _tree.NodeHoverEnter += _hover.OnNodeHoverEnter;
            _tree.NodeHoverExit += _hover.OnNodeHoverExit;
            // Positions are written before icon rotations are corrected and before the node rects
            // are read.
            var layoutResult = TalentTreeLayoutCoordinator.ApplyRadialLayout(_tree);
            _tree.CorrectIconRotations();
            _nodeRects = _tree.GetNodeRects();

            TalentTreeLayoutCoordinator.ResizeWorldToFit(layoutResult.MaxRadius, _view);

            // Passing the previous tracker lets the coordinator clean up and destroy it before it
            // attaches a new one.
            _sectorTracker = TalentTreeLayoutCoordinator.InitSectorLabelTracker(_view, layoutResult, _nodeRects, _sectorTracker);

            _paths = new TalentTreePathView();
            _paths.Build(_view.PathsRootRt, _nodeRects);
            // Path transforms are rebuilt after the nodes have their positions.
            _paths.RebuildTransforms();

            _statsPanel = new StatsPanelView();
            _statsPanel.Build(_view.PanelRect, Layout);
            _statsPanel.ApplyLocalization();
            _statsPanel.SetVisible(false);

            _hoverTooltip = new TalentHoverTooltip();
            _hoverTooltip.Build(_view.PanelRect);
            // The tooltip's select, select-all and deselect buttons stage or unstage ranks through
            // the selection controller.
            _hoverTooltip.SelectRequested += _selection.StageById;
            _hoverTooltip.SelectAllRequested += _selection.StageAllById;
            _hoverTooltip.DeselectRequested += _selection.UnstageById;
            _hoverTooltip.Hide();

            _applyConfirmDialog = new TalentApplyConfirmDialog();
            // Confirming the dialog applies the staged draft.
            _applyConfirmDialog.Build(_view.PanelRect, () =>
            {
                _selection?.ApplyDraft();
            });

            if (_view.PanelClickCatcher != null)
                _view.PanelClickCatcher.Clicked += _selection.OnPanelClicked;

            _search = new TalentSearchController(
                _view.SearchInput,
                _view.SearchInputRt,
                _view.SearchDropdown,
                _view.SearchDropdownRt,
                TalentUiTheme.Default,
                Layout);
            // Search matches translated display names, and picking a result goes through
            // SelectTalent.
            _search.Bind(GetTalentDisplayName, _selection.SelectTalent);
            _search.RebuildIndex(TalentRegistry.All);

            // The final predicate is true while the confirm dialog or the search dropdown is
            // showing.
            _gamepad = new TalentWindowGamepadController(
                _view,
                _nodeRects,
                _selection,
                GetCenterTarget,
                () => (_applyConfirmDialog != null && _applyConfirmDialog.IsVisible)
                      || (_search != null && _search.IsDropdownVisible));

            ApplyZOrder();
        }

        /// <summary>
        /// Runs from OnOpened and needs InventoryGui.instance. Stats, Apply, Reset and tooltip
        /// bindings share one list that holds the confirm dialog root and search dropdown as
        /// blocking elements, while the close binding gets none.
        /// </summary>
        private static void BindGamepad()
        {
            if (_gamepadBound || InventoryGui.instance == null) return;
            _gamepadBound = true;

            var blockers = new List<GameObject>();
            if (_applyConfirmDialog?.Root != null) blockers.Add(_applyConfirmDialog.Root);
            if (_view.SearchDropdown != null) blockers.Add(_view.SearchDropdown);

            GamepadHints.Bind(_view.CloseButton, null, "JoyButtonB");
            BlockBy(GamepadHints.Bind(_view.StatsButton, "JoyRStick"), blockers);
            BlockBy(GamepadHints.Bind(_view.ApplyButton, "JoyButtonX"), blockers);
            BlockBy(GamepadHints.Bind(_view.ResetButton, "JoyBack"), blockers);

            BlockBy(_hoverTooltip?.BindGamepad(), blockers);
            _applyConfirmDialog?.BindGamepad();

            _searchHint = GamepadHints.CreateHint(_view.SearchInputRt, "JoyLStick");
        }

        private static void BlockBy(UIGamePad pad, List<GameObject> blockers)
        {
            // A null pad is skipped silently.
            if (pad != null) pad.m_blockingElements = blockers;
        }

        /// <summary>
        /// Each call moves the object to the end of its parent's children, and later siblings draw
        /// on top, so among siblings the confirm dialog moved last ends up topmost.
        /// </summary>
        private static void ApplyZOrder()
        {
            _view.SearchInputRt?.SetAsLastSibling();
            _view.SearchDropdownRt?.SetAsLastSibling();
            _statsPanel?.Root?.transform.SetAsLastSibling();
            _hoverTooltip?.Root?.transform.SetAsLastSibling();
            _applyConfirmDialog?.Root?.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Resets all per-open state, so every opening starts with no pin, hover, tooltip, stats
        /// panel, dialog, highlight or search text left over.
        /// </summary>
        private static void OnOpened()
        {
            TalentPointsNotice.MarkSeen(Player.m_localPlayer);

            BindGamepad();

            // Park the current selection and take focus off it; it is restored after closing.
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                _selectedBeforeOpen = eventSystem.currentSelectedGameObject;
                eventSystem.SetSelectedGameObject(null);
            }

            // Clears any pending A-button state before the window's own controls read input.
            if (ZInput.instance != null)
                ZInput.ResetButtonStatus("JoyButtonA");

            _selection?.ResetOnOpen();
            _hover?.Reset();
            _gamepad?.Reset();
            // Seeding this value keeps Tick from treating the first frame as a gamepad mode
            // change.
            _gamepadWasActive = ZInput.IsGamepadActive();
            _statsOpen = false;

            _hoverTooltip?.Hide();
            _statsPanel?.SetVisible(false);
            _applyConfirmDialog?.Hide();
            _tree?.ClearAllHighlights();
            UpdateDraftButtonsInteractable();

            // Content size and AutoFitZoom are recalculated for the current viewport. For example,
            // a 1600×900 viewport with TreeBaseSize 2000 gives min(0.8, 0.45)·0.9 = 0.405, clamped
            // to the zoom limits. A non-positive result falls back to StartZoom, and the target is
            // never below MinZoom.
            TalentTreeLayoutCoordinator.RecalculateForViewport(_view);
            float autoFit = TalentTreeLayoutCoordinator.AutoFitZoom;
            float target = autoFit > 0f ? autoFit : (float)Layout.StartZoom;
            target = Mathf.Max(target, (float)Layout.MinZoom);

            _view?.Zoom?.SetScale(target);

            if (_view?.Zoom != null)
            {
                _view.Zoom.Initialize(
                    _view.ViewportRt,
                    _view.ContentRt,
                    _view.ScrollRect,
                    Layout.MinZoom,
                    Layout.MaxZoom,
                    Layout.ZoomFactorPerStep,
                    Layout.MouseWheelDeadzone);
                // SetScale runs again after Initialize, so the scale is the target once the zoom
                // controller has its viewport, content and limits.
                _view.Zoom.SetScale(target);
            }

            _search?.Clear();
            // The index is rebuilt on each open so it matches the registry's current talents.
            _search?.RebuildIndex(TalentRegistry.All);

            Refresh();
        }

        /// <summary>
        /// Closing only schedules the selection restore, which Tick performs.
        /// </summary>
        private static void OnClosed()
        {
            // The parked selection is restored after a two-frame wait.
            _reselectAtFrame = Time.frameCount + 2;
        }

        /// <summary>
        /// The parked object is cleared whatever happens, so the restore runs once. It is
        /// reselected only if it is still active in the hierarchy and the inventory is visible.
        /// </summary>
        private static void RestoreInventorySelection()
        {
            GameObject parked = _selectedBeforeOpen;
            _selectedBeforeOpen = null;

            var eventSystem = EventSystem.current;
            if (eventSystem != null && parked != null && parked.activeInHierarchy && InventoryGui.IsVisible())
                eventSystem.SetSelectedGameObject(parked);
        }

        private static void Tick()
        {
            // This check runs even while the window is closed, which is how the parked selection
            // is restored after closing.
            if (_selectedBeforeOpen != null && !IsOpen && Time.frameCount >= _reselectAtFrame)
                RestoreInventorySelection();

            if (_pendingBuild || _pendingOpen)
            {
                if (_view != null && _view.Root == null)
                    _view = null;

                if (GUIManager.Instance != null && GUIManager.CustomGUIFront != null)
                {
                    EnsureBuilt();
                    _pendingBuild = false;
                    _loggedGuiNotReady = false;

                    // A pending open is used up once a root exists, and it only opens the window
                    // if the root is not already active.
                    if (_pendingOpen && _view?.Root != null)
                    {
                        _pendingOpen = false;
                        if (!_view.Root.activeSelf)
                        {
                            _view.Root.SetActive(true);
                            GUIManager.BlockInput(true);
                            OnOpened();
                        }
                    }
                }
            }

            if (!IsOpen) return;

            // Escape and B peel off one layer per press: the confirm dialog first, then the search
            // dropdown, then (for Escape only) the pinned selection, and otherwise the window
            // closes. B's status is reset so other UI does not read the same press.
            bool joystickBack = ZInput.GetButtonDown("JoyButtonB");
            if (joystickBack || ZInput.GetKeyDown(KeyCode.Escape, true) || Input.GetKeyDown(KeyCode.Escape))
            {
                if (joystickBack)
                    ZInput.ResetButtonStatus("JoyButtonB");

                if (_applyConfirmDialog != null && _applyConfirmDialog.IsVisible)
                {
                    _applyConfirmDialog.Hide();
                }
                else if (_search != null && _search.IsDropdownVisible)
                {
                    _search.HideDropdown();
                }
                else if (!joystickBack && _selection != null && _selection.Pinned)
                {
                    _selection.CloseAndUnpin();
                }
                else
                {
                    // The return skips the rest of the frame's updates because the window has just
                    // closed.
                    Toggle();
                    return;
                }
            }

            _search?.Tick();
            _hoverTooltip?.Tick();

            bool modalVisible = _applyConfirmDialog != null && _applyConfirmDialog.IsVisible;
            // Touch input rules out exclusive gamepad mode, which hides the search hint and its
            // gamepad handling.
            bool exclusiveGamepad = ZInput.IsExclusiveGamepadActive() && !ZInput.IsTouchActive();
            // Search gamepad input is blocked while the apply confirm dialog is visible.
            if (exclusiveGamepad && !modalVisible) _search?.TickGamepad();
            if (_searchHint != null && _searchHint.activeSelf != exclusiveGamepad)
                _searchHint.SetActive(exclusiveGamepad);

            _gamepad?.Tick();

            bool gamepadActive = ZInput.IsGamepadActive();
            if (_gamepadGroup != null && _gamepadGroup.activeSelf != gamepadActive)
                _gamepadGroup.SetActive(gamepadActive);

            // While a gamepad is active, any EventSystem selection inside this window is cleared
            // every frame.
            if (gamepadActive)
                ClearSelection();

            if (gamepadActive != _gamepadWasActive)
            {
                _gamepadWasActive = gamepadActive;
                // Refreshes once per switch between gamepad and other input.
                Refresh();
            }

            if (_hoverTooltip != null && _nodeRects != null && _selection != null && _hover != null)
            {
                // The pinned selection takes precedence over the hover candidate. The tooltip is
                // repositioned every tick, so it follows its node as the content moves or zooms.
                string anchorId = _selection.Pinned ? _selection.SelectedId : _hover.CandidateId;
                if (!string.IsNullOrEmpty(anchorId) && _nodeRects.TryGetValue(anchorId, out var anchorRect))
                    _hoverTooltip.UpdatePosition(anchorRect);
            }

            _hover?.Tick();
        }

        /// <summary>
        /// Clears the current UI selection if it belongs to this window. Selections owned by
        /// other UI are left untouched.
        /// </summary>
        private static void ClearSelection()
        {
            var es = EventSystem.current;
            GameObject current = es != null ? es.currentSelectedGameObject : null;
            // Only selections under this window's root are cleared, and selections owned by other
            // UI are left alone.
            if (current != null && current.transform.IsChildOf(_view.Root.transform))
                es.SetSelectedGameObject(null);
        }

        private static void HidePreview()
        {
            _hoverTooltip?.Hide();
            _tree?.ClearAllHighlights();
        }

        /// <summary>
        /// Needs a local player and a registered definition. It highlights only this node, then
        /// shows the tooltip only if the node has a rect.
        /// </summary>
        private static void ShowHoverPreview(string id, bool pinned = false)
        {
            var local = Player.m_localPlayer;
            if (local == null) return;
            if (!TalentRegistry.TryGet(id, out var def)) return;

            _tree.ClearAllHighlights();
            _tree.SetHighlighted(id, true, Layout.SelectedNodeScale);

            var runtime = TalentRuntimeService.Get(local);
            int committedRank = 0;
            int draftRank = 0;
            // A missing key, or a null runtime that skips the call, leaves the rank at 0.
            runtime?.State.Ranks.TryGetValue(id, out committedRank);
            runtime?.DraftRanks.TryGetValue(id, out draftRank);
            bool canUnlock = runtime != null && TalentWindowSelectionController.CanUnlock(runtime, def);

            // The tooltip gets lookups for effective rank and committed rank per talent id, or
            // null for both when there is no runtime.
            if (_nodeRects != null && _nodeRects.TryGetValue(id, out var rect))
                _hoverTooltip?.ShowFor(
                    def,
                    rect,
                    committedRank,
                    draftRank,
                    runtime != null ? (Func<string, int>)runtime.GetEffectiveRank : null,
                    runtime != null ? (Func<string, int>)(tid => runtime.State.Ranks.TryGetValue(tid, out var r) ? r : 0) : null,
                    canUnlock,
                    pinned);
        }

        private static void CenterOnNode(string id)
        {
            var target = GetCenterTarget(id);
            if (!target.HasValue) return;
            _view.ContentRt.anchoredPosition = target.Value;
            // Zeroing the velocity stops ScrollRect inertia from moving the content off the node
            // after the jump.
            if (_view.ScrollRect != null) _view.ScrollRect.velocity = Vector2.zero;
        }

        /// <summary>
        /// The node's position is scaled by the content scale and negated to bring it under the
        /// viewport center. It is then clamped to half of how far the scaled content exceeds the
        /// viewport. For example, content 3000 wide at scale 0.5 with a viewport 1000 wide gives
        /// maxX 250, so a node at x 800 gives -400, which clamps to -250.
        /// </summary>
        private static Vector2? GetCenterTarget(string id)
        {
            if (_view?.ContentRt == null || _view.ViewportRt == null) return null;
            if (_nodeRects == null && _tree != null)
                _nodeRects = _tree.GetNodeRects();
            if (_nodeRects == null) return null;
            if (!_nodeRects.TryGetValue(id, out var rt) || rt == null) return null;

            // Only the x scale is read, and it is applied to both axes.
            float s = _view.ContentRt.localScale.x;
            var nodePos = rt.anchoredPosition;
            var target = -(nodePos * s);

            float contentW = _view.ContentRt.sizeDelta.x * s;
            float contentH = _view.ContentRt.sizeDelta.y * s;
            float vpW = _view.ViewportRt.rect.width;
            float vpH = _view.ViewportRt.rect.height;
            float maxX = Mathf.Max(0f, (contentW - vpW) * 0.5f);
            float maxY = Mathf.Max(0f, (contentH - vpH) * 0.5f);
            target.x = Mathf.Clamp(target.x, -maxX, maxX);
            target.y = Mathf.Clamp(target.y, -maxY, maxY);
            return target;
        }

        private static void OnApplyClicked()
        {
            var local = Player.m_localPlayer;
            if (local == null) return;

            int cost = TalentDraftService.GetPendingCost(local);
            // Nothing opens unless the draft has a positive pending cost. With a cost of 3 and 2
            // available points, the dialog receives 3 and 5.
            if (cost <= 0) return;

            int total = TalentPointBudgetService.GetAvailablePoints(local) + cost;
            _applyConfirmDialog?.Show(cost, total);
        }

        private static void OnResetDraftClicked()
        {
            _selection?.ResetDraft();
        }

        /// <summary>
        /// The buttons are shown or hidden, not disabled, depending on whether a draft is pending.
        /// </summary>
        private static void UpdateDraftButtonsInteractable()
        {
            bool hasPending = TalentWindowSelectionController.HasPendingDraft();
            _view?.ApplyButton?.gameObject.SetActive(hasPending);
            _view?.ResetButton?.gameObject.SetActive(hasPending);
        }

        private static void ToggleStats()
        {
            var local = Player.m_localPlayer;
            if (local == null) return;

            // The panel is refreshed only when it opens, and Refresh keeps it current while it
            // stays open.
            _statsOpen = !_statsOpen;
            _statsPanel?.SetVisible(_statsOpen);
            if (_statsOpen)
            {
                var runtime = TalentRuntimeService.Get(local);
                if (runtime != null) _statsPanel?.Refresh(runtime);
            }
        }

        /// <summary>
        /// Needs both a local player and a runtime, and otherwise does nothing. The points text
        /// blinks while a draft is pending, between the planned color darkened by 0.55 and the
        /// planned color itself.
        /// </summary>
        private static void Refresh()
        {
            var local = Player.m_localPlayer;
            if (local == null) return;

            var runtime = TalentRuntimeService.Get(local);
            if (runtime == null) return;

            if (_view?.PointsText != null)
            {
                int points = TalentPointBudgetService.GetAvailablePoints(local, runtime);
                _view.PointsText.text = points.ToString();
                var pointBase = TalentUiTheme.Default.PlannedTextColor;
                BlinkingTextEffect.SetActive(
                    _view.PointsText,
                    TalentDraftService.HasPendingDraft(local),
                    BlinkingTextEffect.Darken(pointBase, 0.55f),
                    pointBase,
                    Color.white);
            }
            _tree.UpdateVisuals(runtime, local);
            _paths.UpdateVisuals(runtime, local);

            if (_statsOpen)
                _statsPanel?.Refresh(runtime);

            // Re-showing the pinned tooltip makes it reflect the new ranks and draft.
            if (_selection != null && _selection.Pinned && !string.IsNullOrEmpty(_selection.SelectedId))
                ShowHoverPreview(_selection.SelectedId, pinned: true);

            UpdateDraftButtonsInteractable();
        }

        private static string GetTalentDisplayName(TalentDefinition def)
        {
            if (def == null) return string.Empty;
            // Falls back to the talent id and then to an empty string when there is no
            // translation.
            return JotunnLocalization.TranslateSmart(def.NameKey) ?? def.Id ?? string.Empty;
        }
    }
}
