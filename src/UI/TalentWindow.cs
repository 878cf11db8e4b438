/*
 * Builds, opens and drives the talent tree window as a set of static state. EnsureBuilt creates
 * the UI under UiRoot.Front, or sets _pendingBuild when that root is missing, and Toggle shows or
 * hides the window while pushing and popping the input block and window stack under the shared
 * WindowOwner key. A persistent host object forwards Update and LateUpdate to Tick and LateTick.
 * These retry deferred builds and opens, restore the inventory's gamepad selection after closing,
 * wake or quiet gamepad controls depending on whether the window is topmost, and keep the tooltip
 * attached to its node. Hover, selection, search and builds panels report through events into the
 * preview and search-mark handlers, and most changes end in Refresh, which redraws the points
 * counter, tree, halos and paths from the local player's talent runtime.
 */
using System;
using System.Collections.Generic;
using Integration;
using Core;
using TalentTree;
using M2Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Core.Builds;

namespace UI
{
    public static class TalentWindow
    {
        /// <summary>
        /// Identity key for UiInputBlock and UiWindowStack; every Push/Open must be matched by a
        /// Pop/Close with this same object, or the window stays registered.
        /// </summary>
        private static readonly object WindowOwner = new object();
        private static TalentWindowView _view;
        private static TalentTreeView _tree;
        private static TalentNodeHalos _halos;
        private static TalentNodeMarks _marks;
        private static TalentTreePathView _paths;
        private static LearnRevealState _reveal;
        private static TalentTreeState _treeState;
        private static TalentHoverTooltip _hoverTooltip;
        /// <summary>
        /// Shared buffer holding the unlock route to a pinned talent. ShowHoverPreview fills it
        /// through TalentRouteService.TryFind, and ShowRoute and CanTakeFirstStep read it. It is
        /// cleared whenever no route should be drawn.
        /// </summary>
        private static readonly List<string> _route = new List<string>();
        private static StatsPanelView _statsPanel;
        private static BuildsPanelView _buildsPanel;
        private static TalentConfirmDialog _confirmDialog;
        private static ApplyWaveEffect _wave;
        private static TalentSearchController _search;
        private static SectorLabelTracker _sectorTracker;
        private static IReadOnlyDictionary<string, RectTransform> _nodeRects;
        private static TalentWindowHoverController _hover;
        private static TalentWindowSelectionController _selection;
        private static TalentWindowGamepadController _gamepad;
        /// <summary>
        /// Group priority given to the UIGroupHandler that BuildUI creates for gamepad navigation.
        /// </summary>
        private const int WindowGroupPriority = 5;
        private static GameObject _gamepadGroup;
        private static GameObject _searchHint;
        private static UIGamePad _tooltipPad;
        private static UIGamePad _applyPad;
        /// <summary>
        /// True once BindGamepad has bound the current buttons; BuildUI resets it because a rebuild
        /// creates new buttons that need binding again.
        /// </summary>
        private static bool _gamepadBound;
        /// <summary>
        /// Last seen ZInput.IsGamepadActive value; when it changes, Tick calls Refresh.
        /// </summary>
        private static bool _gamepadWasActive;
        /// <summary>
        /// Inventory object that held the EventSystem selection when the window opened; it is
        /// restored after closing, then cleared.
        /// </summary>
        private static GameObject _selectedBeforeOpen;
        /// <summary>
        /// Frame number on or after which Tick restores _selectedBeforeOpen; OnClosed sets it two
        /// frames ahead.
        /// </summary>
        private static int _reselectAtFrame;
        /// <summary>
        /// Stats panel visibility as tracked here; ToggleStats flips it, and Refresh only refreshes
        /// the stats panel while it is true.
        /// </summary>
        private static bool _statsOpen;
        private static GameObject _updaterHost;
        private static UpdateLoopRunner _loop;
        private static LateUpdateLoopRunner _lateLoop;
        /// <summary>
        /// Set when a build could not happen because UiRoot.Front was missing; Tick retries it each
        /// frame.
        /// </summary>
        private static bool _pendingBuild;
        /// <summary>
        /// Set when Toggle was asked to open before the UI existed; Tick opens the window as soon
        /// as a build succeeds.
        /// </summary>
        private static bool _pendingOpen;
        /// <summary>
        /// Limits the not-ready warning to once per stretch of failed Toggles; it is reset once the
        /// UI becomes available.
        /// </summary>
        private static bool _loggedGuiNotReady;
        /// <summary>
        /// Starts false, so the first Tick that finds the window on top wakes the gamepad buttons.
        /// </summary>
        private static bool _wasOnTop;
        /// <summary>
        /// Lets ShowRoute(..., false) return early when no route was drawn, so hiding an absent
        /// route does no path work.
        /// </summary>
        private static bool _routeShown;
        /// <summary>
        /// Non-null while a saved build is rendered on the tree; while set, ShowHoverPreview draws
        /// no route.
        /// </summary>
        private static ResolvedBuild _buildPreview;
        /// <summary>
        /// Node ids of the current search mark, or null when there is none; the gamepad controller
        /// also reads it through SearchMarks.
        /// </summary>
        private static IReadOnlyList<string> _markNodes;
        /// <summary>
        /// Id of the talent a non-typed, single-hit search choice opened; the mark is ended when
        /// that talent is no longer the pinned selection.
        /// </summary>
        private static string _markOpened;
        private static TalentUiLayout Layout => TalentUiLayout.Default;
        private static TalentUiTheme Theme => TalentUiTheme.Default;

        /// <summary>
        /// Requires a live root (a destroyed Unity object compares equal to null) that is also
        /// active itself.
        /// </summary>
        public static bool IsOpen => _view?.Root != null
                                     && _view.Root.activeSelf;
        internal static bool IsBuildsPanelOpen => IsOpen && _buildsPanel != null && _buildsPanel.IsVisible;

        /// <summary>
        /// Makes sure a live window exists under the current UiRoot.Front. It starts the update
        /// loop first, so that Tick can retry a deferred build. It then either defers, tears down a
        /// window attached to an outdated front root, or builds a new one.
        /// </summary>
        public static void EnsureBuilt()
        {
            EnsureUpdateLoop();
            // The root can be destroyed from outside; dropping the dead reference lets the checks
            // below rebuild instead of using it.
            if (_view != null && _view.Root == null) _view = null;

            if (UiRoot.Front == null)
            {
                _pendingBuild = true;
                return;
            }

            // The window belongs to a different front root than the current one, so it is
            // destroyed and rebuilt. If it was open, the input block and window stack are released
            // first so they are not left holding WindowOwner.
            if (_view != null && _view.Root != null && _view.Root.transform.parent != UiRoot.Front)
            {
                if (_view.Root.activeSelf)
                {
                    UiInputBlock.Pop(WindowOwner);
                    UiWindowStack.Close(WindowOwner);
                }
                UnityEngine.Object.Destroy(_view.Root);
                _view = null;
            }
            // A live view already sits under the current front root, so there is nothing to build.
            if (_view != null) return;
            // On failure the error is logged and _view stays null, so the next EnsureBuilt
            // attempts the build again.
            try
            {
                BuildUI();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Failed building Talent window UI: {e}");
                _view = null;
            }
        }

        /// <summary>
        /// Creates the loop host once. DontDestroyOnLoad keeps it across scene loads, so Tick and
        /// LateTick keep running even while the window itself is gone or rebuilding.
        /// </summary>
        private static void EnsureUpdateLoop()
        {
            if (_loop != null) return;
            _updaterHost = new GameObject("TalentTree_UpdateLoop");
            UnityEngine.Object.DontDestroyOnLoad(_updaterHost);

            _loop = _updaterHost.AddComponent<UpdateLoopRunner>();
            _loop.Tick = Tick;
            _lateLoop = _updaterHost.AddComponent<LateUpdateLoopRunner>();
            _lateLoop.Tick = LateTick;
        }

        /// <summary>
        /// Opens or closes the window. If no UI can be built yet, it queues both a build and an
        /// open for Tick and warns once.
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
                    Plugin.Log.LogWarning("Talent window UI is not ready yet (Custom GUI is rebuilding). It will open automatically once available.");
                    _loggedGuiNotReady = true;
                }
                return;
            }

            _loggedGuiNotReady = false;
            // The new state is the opposite of the root's current activeSelf.
            bool show = !_view.Root.activeSelf;
            // Before hiding, the builds panel is closed and the apply wave stops, so neither is
            // left running under an inactive root.
            if (!show)
            {
                _buildsPanel?.SetVisible(false);
                if (_wave != null) _wave.Stop(false);
            }
            _view.Root.SetActive(show);
            // Opening registers with the input block and window stack, with Back as this window's
            // back handler. OnOpened runs last, after the root is active and registered.
            if (show)
            {
                UiInputBlock.Push(WindowOwner);
                UiWindowStack.Open(WindowOwner, _view.Root.transform, Back);
            }
            else
            {
                UiInputBlock.Pop(WindowOwner);
                UiWindowStack.Close(WindowOwner);
            }
            if (show)
                OnOpened();
            else
                OnClosed();
        }

        private static void BuildUI()
        {
            // Constructs every sub-view and controller and wires their events. It runs again after
            // each rebuild, which is why the gamepad fields are reset and static subscriptions are
            // guarded.
            _view = TalentWindowView.Build();
            _view.ApplyLocalization();

            // Gamepad navigation: group that mirrors the window visibility so our
            // UIGamePad buttons join Valheim's gamepad-selectable pool.
            GameObject groupObj = UiFactory.CreateRect("GamepadGroup", _view.Root.transform).gameObject;
            // The handler lives on a child of the root, so it is hidden along with the window; it
            // starts inactive, and Tick only activates it while a gamepad is active and the window
            // is on top.
            var gamepadGroup = groupObj.AddComponent<UIGroupHandler>();
            gamepadGroup.m_groupPriority = WindowGroupPriority;
            _gamepadGroup = groupObj;
            _gamepadGroup.SetActive(false);
            // New buttons exist now, so the next OnOpened must bind them again.
            _gamepadBound = false;
            _tooltipPad = null;
            _applyPad = null;

            // Header button events
            if (_view.CloseButton != null)
                _view.CloseButton.onClick.AddListener(Toggle);
            if (_view.StatsButton != null)
                _view.StatsButton.onClick.AddListener(ToggleStats);
            if (_view.BuildsButton != null)
                _view.BuildsButton.onClick.AddListener(ToggleBuilds);
            if (_view.ApplyButton != null)
                _view.ApplyButton.onClick.AddListener(OnApplyClicked);
            if (_view.ResetButton != null)
                _view.ResetButton.onClick.AddListener(OnResetDraftClicked);
            // LocalizationUpdated is static and outlives the view, so removing before adding keeps
            // repeated builds from stacking duplicate handlers.
            TalentLocalization.LocalizationUpdated -= OnLocalizationUpdated;
            TalentLocalization.LocalizationUpdated += OnLocalizationUpdated;

            // The pinned check reads _selection lazily inside the lambda, so it works even though
            // _selection is only assigned on the next line.
            _hover = new TalentWindowHoverController(Layout, () => _selection != null && _selection.Pinned, id => ShowHoverPreview(id), HidePreview);
            _selection = new TalentWindowSelectionController(_hover, ShowHoverPreview, HidePreview, CenterOnNode, Refresh, OnDraftApplied);
            // Whenever the selection changes, a search mark tied to a talent that is no longer
            // pinned is removed.
            _selection.Changed += EndMarkOfClosedTalent;

            // The same reveal state is shared by the tree state and by the apply wave effect
            // created below.
            _reveal = new LearnRevealState();
            _treeState = new TalentTreeState(_reveal);

            _halos = new TalentNodeHalos(Layout, Theme);
            _marks = new TalentNodeMarks(Layout);
            _tree = new TalentTreeView(Layout, Theme, _marks);
            _tree.Build(_view.NodesRootRt, TalentRegistry.All);
            if (_view.TreePointer != null)
            {
                // The pointer handler resolves positions to nodes through _tree.NodeAt and routes
                // clicks and hovers to the selection and hover controllers.
                _view.TreePointer.Init(_tree.NodeAt);
                _view.TreePointer.NodeClicked += _selection.OnNodeClicked;
                _view.TreePointer.NodeEnter    += _hover.OnNodeHoverEnter;
                _view.TreePointer.NodeExit     += _hover.OnNodeHoverExit;
                _view.TreePointer.EmptyClicked += _selection.OnPanelClicked;
            }

            // Compute the radial layout (writes anchoredPositions), resize the
            // world once to fit, then read back the final rects so the halos and
            // paths below measure the real anchored geometry.
            var radialLayout = TalentTreeLayoutCoordinator.ApplyRadialLayout(_tree);
            _nodeRects = _tree.NodeRects;
            TalentTreeLayoutCoordinator.ResizeWorldToFit(radialLayout.MaxRadius, _view, _sectorTracker);

            // InitSectorLabelTracker receives the previous tracker (null on a first build) and
            // returns the one kept in _sectorTracker.
            _sectorTracker = TalentTreeLayoutCoordinator.InitSectorLabelTracker(_view, radialLayout, _nodeRects, _sectorTracker);

            // Halos, paths and marks all parent to PathsRootRt and measure the final _nodeRects
            // that were read back above.
            _halos.Build(_view.PathsRootRt, TalentRegistry.All, _nodeRects);
            _paths = new TalentTreePathView(_view.PathsRootRt, Layout, Theme);
            _paths.Build(TalentRegistry.All, _nodeRects);
            _marks.Build(_view.PathsRootRt, _nodeRects);
            _wave = _view.NodesRootRt.gameObject.AddComponent<ApplyWaveEffect>();
            // The wave gets RefreshTree as a callback, so it can redraw node, halo and path
            // visuals without the full Refresh.
            _wave.Init(_tree, _paths, _reveal, RefreshTree, Layout, Theme, _view.PathsRootRt);
            if (_view.TreeClip != null) _view.TreeClip.Invalidate();

            // Stats panel
            _statsPanel = new StatsPanelView();
            _statsPanel.Build(_view.PanelRect, Layout);
            _statsPanel.ApplyLocalization();
            _statsPanel.SetVisible(false);

            // Builds panel
            var library = new BuildLibrary(BuildLibraryLocation.FilePath);
            // The saved builds library is loaded from its file once for each UI build.
            library.Load();
            _buildsPanel = new BuildsPanelView();
            _buildsPanel.Build(_view.PanelRect, Layout, library);
            _buildsPanel.PreviewRequested += ShowBuildPreview;
            _buildsPanel.PreviewHidden += HideBuildPreview;
            _buildsPanel.ApplyRequested += OnBuildApplyRequested;
            // _confirmDialog is created further down; the lambda runs only on a later request, by
            // which time it is assigned.
            _buildsPanel.ConfirmRequested += (message, onConfirm) =>
            {
                _confirmDialog?.Show(message, onConfirm);
            };
            _buildsPanel.KeysChanged += TalentKeyHintsView.SetBuildsKeys;

            _hoverTooltip = new TalentHoverTooltip();
            _hoverTooltip.Build(_view.PanelRect);
            // Registers the tooltip with the tree clip as well, alongside the tree content.
            _view.TreeClip?.AlsoClip(_hoverTooltip.Root.transform);
            // Tooltip buttons stage, stage all ranks, or unstage talents through the selection
            // controller.
            _hoverTooltip.SelectRequested += _selection.StageById;
            _hoverTooltip.SelectAllRequested += _selection.StageAllById;
            _hoverTooltip.DeselectRequested += _selection.UnstageById;
            _hoverTooltip.Hide();

            _confirmDialog = new TalentConfirmDialog();
            _confirmDialog.Build(_view.PanelRect);

            if (_view.PanelClickCatcher != null)
                _view.PanelClickCatcher.Clicked += _selection.OnPanelClicked;

            _search = new TalentSearchController(_view.SearchInput, _view.SearchInputRt, _view.SearchDropdown, _view.SearchDropdownRt, Theme, Layout);
            _search.Bind(GetTalentDisplayName);
            _search.Chosen += ShowSearchMark;
            _search.Emptied += HideSearchMark;
            _search.RebuildIndex(TalentRegistry.All);

            // The first predicate reports when a modal layer (confirm dialog, search dropdown or
            // text dialog) is up; the second reports when the builds panel is showing.
            _gamepad = new TalentWindowGamepadController(_view, _nodeRects, _selection, GetCenterTarget, () => (_confirmDialog != null && _confirmDialog.IsVisible) || (_search != null && _search.IsDropdownVisible) || ValheimTextDialog.IsOpen, () => _buildsPanel != null && _buildsPanel.IsVisible);
            // Evaluated on each call, so the controller always sees the current _markNodes,
            // including null.
            _gamepad.SearchMarks = () => _markNodes;
            // Done last, so the panels created above are reordered after everything else has been
            // built.
            ApplyZOrder();
        }

        /// <summary>
        /// Binds gamepad hints to the header buttons, tooltip and confirm dialog. It runs at most
        /// once per built UI and waits until InventoryGui exists. Most pads share one blockers list
        /// of the confirm dialog, search dropdown and text dialog panel; the close button is left
        /// without it.
        /// </summary>
        private static void BindGamepad()
        {
            if (_gamepadBound || InventoryGui.instance == null) return;
            _gamepadBound = true;

            var blockers = new List<GameObject>();
            if (_confirmDialog?.Root != null) blockers.Add(_confirmDialog.Root);
            if (_view.SearchDropdown != null) blockers.Add(_view.SearchDropdown);
            if (ValheimTextDialog.Panel != null) blockers.Add(ValheimTextDialog.Panel);

            GamepadHints.Bind(_view.CloseButton, null, "JoyButtonB");
            BlockBy(GamepadHints.Bind(_view.StatsButton, "JoyRStick", null), blockers);
            BlockBy(GamepadHints.Bind(_view.BuildsButton, "JoyStart", null), blockers);
            // The apply and tooltip pads are kept in fields so that Tick can put them to sleep
            // each frame while the builds panel owns input.
            _applyPad = GamepadHints.Bind(_view.ApplyButton, "JoyButtonX", null);
            BlockBy(_applyPad, blockers);
            BlockBy(GamepadHints.Bind(_view.ResetButton, "JoyBack", null), blockers);
            _tooltipPad = _hoverTooltip?.BindGamepad();
            BlockBy(_tooltipPad, blockers);
            _confirmDialog?.BindGamepad();

            _searchHint = GamepadHints.CreateHint(_view.SearchInputRt, new[] { "JoyLStick" });
        }

        /// <summary>
        /// Closes one UI layer per call, innermost first: confirm dialog, search dropdown, builds
        /// rename, builds panel state (controller only), pinned talent (non-controller only),
        /// search mark, builds panel, and finally the window. It does nothing while
        /// ValheimTextDialog.OpenLately is true.
        /// </summary>
        private static void Back(bool fromController)
        {
            if (ValheimTextDialog.OpenLately) return;

            if (_confirmDialog != null && _confirmDialog.IsVisible)
            {
                _confirmDialog.Hide();
                return;
            }
            if (_search != null && _search.IsDropdownVisible)
            {
                _search.HideDropdown();
                return;
            }
            if (_buildsPanel != null && _buildsPanel.CancelRename())
            {
                return;
            }

            // Controller back lets the builds panel step back through its own state first.
            if (fromController && _buildsPanel != null && _buildsPanel.Back())
            {
                return;
            }

            // Outside the controller, a pinned talent is unpinned before anything else closes.
            if (!fromController && _selection != null && _selection.Pinned)
            {
                _selection.CloseAndUnpin();
                return;
            }

            // An active search mark is removed before the builds panel or the window closes.
            if (_markNodes != null)
            {
                HideSearchMark();
                return;
            }

            if (_buildsPanel != null && _buildsPanel.IsVisible)
            {
                _buildsPanel.SetVisible(false);
                return;
            }
            // The last step closes through Toggle, so the input block and window stack are
            // released as well.
            if (IsOpen)
                Toggle();
        }

        /// <summary>
        /// Includes inactive children (the true argument), so pads hidden right now are also
        /// enabled or disabled.
        /// </summary>
        private static void SetGamepadButtonsActive(bool active)
        {
            if (_view?.Root == null) return;
            foreach (var pad in _view.Root.GetComponentsInChildren<UIGamePad>(true))
                SetPadAwake(pad, active);
        }

        /// <summary>
        /// Writes enabled only when it differs from the target; when putting a pad to sleep it also
        /// hides the pad's hint object if shown.
        /// </summary>
        private static void SetPadAwake(UIGamePad pad, bool awake)
        {
            if (pad == null) return;
            if (pad.enabled != awake) pad.enabled = awake;
            if (!awake && pad.m_hint != null && pad.m_hint.activeSelf) pad.m_hint.SetActive(false);
        }

        /// <summary>
        /// Each pad is given the same list instance, not a copy.
        /// </summary>
        private static void BlockBy(UIGamePad pad, List<GameObject> blockers)
        {
            if (pad != null) pad.m_blockingElements = blockers;
        }

        /// <summary>
        /// Since the event is static, it can fire without a live window; it then returns. Otherwise
        /// it relabels every part, rebuilds the search index for the new names, and redraws if
        /// open.
        /// </summary>
        private static void OnLocalizationUpdated()
        {
            if (_view?.Root == null) return;
            _view.ApplyLocalization();
            _statsPanel?.ApplyLocalization();
            _buildsPanel?.ApplyLocalization();
            if (_sectorTracker != null) _sectorTracker.RefreshLabelText();
            _hoverTooltip?.ApplyLocalization();
            _confirmDialog?.ApplyLocalization();
            TalentKeyHintsView.Invalidate();
            _search?.RebuildIndex(TalentRegistry.All);
            if (IsOpen) Refresh();
        }

        /// <summary>
        /// Moves each element to the last sibling in turn, so among elements sharing a parent the
        /// later lines draw on top and the confirm dialog ends uppermost.
        /// </summary>
        private static void ApplyZOrder()
        {
            _view.SearchInputRt?.SetAsLastSibling();
            _view.SearchDropdownRt?.SetAsLastSibling();
            _statsPanel?.Root?.transform.SetAsLastSibling();
            _buildsPanel?.Root?.transform.SetAsLastSibling();
            _hoverTooltip?.Root?.transform.SetAsLastSibling();
            _confirmDialog?.Root?.transform.SetAsLastSibling();
        }

        private static void OnOpened()
        {
            // Tells the points notice that the player has now seen the window.
            TalentPointsNotice.MarkSeen(Player.m_localPlayer);
            BindGamepad();

            // Lift inventory's pad selection so our buttons can take over, but remember
            // who held it so it can be restored on close.
            var es = EventSystem.current;
            // The remembered object is given back by RestoreInventorySelection after closing.
            if (es != null)
            {
                _selectedBeforeOpen = es.currentSelectedGameObject;
                es.SetSelectedGameObject(null);
            }

            // The press that opened the window may still read as held on this tick;
            // reset it so it doesn't fire again inside the window.
            if (ZInput.instance != null) ZInput.ResetButtonStatus("JoyButtonA");

            // Clears all transient state (hover, pins, panels, previews, search mark), so each
            // opening starts from a plain tree view.
            _selection?.ResetOnOpen();
            _hover?.Reset();
            _gamepad?.Reset();
            _gamepadWasActive = ZInput.IsGamepadActive();
            _statsOpen = false;
            HidePreview();
            _statsPanel?.SetVisible(false);
            _buildsPanel?.SetVisible(false);
            _confirmDialog?.Hide();
            HideBuildPreview();
            HideSearchMark();
            UpdateDraftButtonsInteractable();

            // Make sure the sizing matches the actual viewport before handing it to
            // the zoom component, and hand over all the tuning constants it needs to
            // clamp pan and zoom around the current viewport/content size.
            TalentTreeLayoutCoordinator.RecalculateForViewport(_view, _sectorTracker);

            if (_view.Zoom != null)
            {
                // MinZoom comes from the coordinator after RecalculateForViewport, so it fits the
                // current viewport; the other limits come from the layout.
                _view.Zoom.Initialize(_view.ViewportRt, _view.ContentRt, _view.ScrollRect, TalentTreeLayoutCoordinator.MinZoom, Layout.MaxZoom, Layout.ZoomFactorPerStep, Layout.MouseWheelDeadzone);
                _view.Zoom.SetScale(TalentTreeLayoutCoordinator.AutoFitZoom);
            }
            // Cancels leftover scroll inertia, centres the scroll position, then shifts by
            // TreeContentCentre so each opening starts at the same spot.
            if (_view.ScrollRect != null)
            {
                _view.ScrollRect.StopMovement();
                _view.ScrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);
                _view.ContentRt.anchoredPosition += Layout.TreeContentCentre;
            }

            _search?.Clear();
            // The index is rebuilt on every opening, so it matches the current registry and
            // language.
            _search?.RebuildIndex(TalentRegistry.All);
            Refresh();
        }

        /// <summary>
        /// Delays the inventory reselection; for example, closing on frame 100 sets 102, and the
        /// first Tick on frame 102 or later restores it.
        /// </summary>
        private static void OnClosed()
        {
            HideSearchMark();
            _reselectAtFrame = Time.frameCount + 2;
        }

        /// <summary>
        /// The memory is cleared before checking, so restoration is tried once. It only happens
        /// when the object is still active in the hierarchy and the inventory is visible.
        /// </summary>
        private static void RestoreInventorySelection()
        {
            var remembered = _selectedBeforeOpen;
            _selectedBeforeOpen = null;

            var es = EventSystem.current;
            if (es != null && remembered != null && remembered.activeInHierarchy && InventoryGui.IsVisible())
                es.SetSelectedGameObject(remembered);
        }

        /// <summary>
        /// Runs every frame whether or not the window is open. It handles text dialogs, deferred
        /// reselection and deferred build/open first, and does the rest only while open.
        /// </summary>
        private static void Tick()
        {
            ValheimTextDialog.Tick();

            if (_selectedBeforeOpen != null && !IsOpen && Time.frameCount >= _reselectAtFrame)
                RestoreInventorySelection();

            if (_pendingBuild || _pendingOpen)
            {
                // Validate the build cache against real liveness: Custom GUI can rebuild
                // and destroy our subtree without a callback, leaving a dead cached ref
                // that would otherwise block rebuild and toggle forever.
                if (_view != null && _view.Root == null) _view = null;
                if (UiRoot.Front != null)
                {
                    EnsureBuilt();
                    _pendingBuild = false;
                    _loggedGuiNotReady = false;
                    // Mirrors Toggle's open path (activate, push block, open stack entry,
                    // OnOpened) for an open that was requested before the UI existed.
                    if (_pendingOpen && _view?.Root != null)
                    {
                        _pendingOpen = false;
                        if (!_view.Root.activeSelf)
                        {
                            _view.Root.SetActive(true);
                            UiInputBlock.Push(WindowOwner);
                            UiWindowStack.Open(WindowOwner, _view.Root.transform, Back);
                            OnOpened();
                        }
                    }
                }
            }

            if (!IsOpen) return;

            // When another window covers this one, all its gamepad buttons are disabled; they wake
            // again when it returns to the top.
            bool onTop = UiWindowStack.IsTop(WindowOwner);
            if (onTop != _wasOnTop)
            {
                _wasOnTop = onTop;
                SetGamepadButtonsActive(onTop);
            }

            _search?.Tick();
            _hoverTooltip?.Tick();
            if (onTop) TickShortcuts();

            // Gamepad input here needs an exclusive, non-touch gamepad, no modal dialog, and this
            // window on top.
            bool modal = (_confirmDialog != null && _confirmDialog.IsVisible) || ValheimTextDialog.IsOpen;
            bool buildsEditing = _buildsPanel != null && _buildsPanel.IsVisible;
            bool gamepad = ZInput.IsExclusiveGamepadActive() && !ZInput.IsTouchActive();
            bool gamepadHere = gamepad && !modal && onTop;

            // The builds panel owns the keys while it is visible.
            if (gamepadHere && !buildsEditing)
                _search?.TickGamepad();
            // The builds panel gets gamepad input unless the search dropdown is open; the search
            // gets it only while the builds panel is hidden.
            if (gamepadHere && (_search == null || !_search.IsDropdownVisible))
                _buildsPanel?.TickGamepad();

            if (!modal && onTop) _buildsPanel?.Tick();

            // The tooltip and apply pads sleep while the builds panel is visible, so its controls
            // own the buttons.
            bool padsLive = onTop && !buildsEditing;
            SetPadAwake(_tooltipPad, padsLive);
            SetPadAwake(_applyPad, padsLive);

            bool showHint = gamepad && onTop && !buildsEditing;
            if (_searchHint != null && _searchHint.activeSelf != showHint)
                _searchHint.SetActive(showHint);

            if (onTop) _gamepad?.Tick();

            // The broader IsGamepadActive check (not exclusive) controls the navigation frame,
            // selection clearing and the mouse/gamepad colouring switch.
            bool gamepadActive = ZInput.IsGamepadActive();
            bool showFrame = gamepadActive && onTop;
            if (_gamepadGroup != null && _gamepadGroup.activeSelf != showFrame)
                _gamepadGroup.SetActive(showFrame);

            // While a gamepad is active, any EventSystem selection inside the window is dropped
            // each frame.
            if (gamepadActive) ClearSelection();

            if (gamepadActive != _gamepadWasActive)
            {
                _gamepadWasActive = gamepadActive;
                Refresh(); // colors nodes differently for mouse vs gamepad aiming
            }

            _hover?.Tick();
        }

        /// <summary>
        /// Runs in LateUpdate, after all Update calls, so the tooltip follows the pinned node or,
        /// if nothing is pinned, the hover candidate at its position for that frame.
        /// </summary>
        private static void LateTick()
        {
            if (!IsOpen || _hoverTooltip == null || _nodeRects == null || _selection == null || _hover == null) return;

            string targetId = _selection.Pinned ? _selection.SelectedId : _hover.CandidateId;
            if (!string.IsNullOrEmpty(targetId) && _nodeRects.TryGetValue(targetId, out var rt))
                _hoverTooltip.UpdatePosition(rt);
        }

        /// <summary>
        /// Only deselects objects under this window's root, leaving selections elsewhere untouched.
        /// </summary>
        private static void ClearSelection()
        {
            var es = EventSystem.current;
            var sel = es != null ? es.currentSelectedGameObject : null;
            if (sel != null && sel.transform.IsChildOf(_view.Root.transform))
                es.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Hides the tooltip, node highlights and route. Because the route buffer is cleared first,
        /// ShowRoute also clears the path route.
        /// </summary>
        private static void HidePreview()
        {
            _hoverTooltip?.Hide();
            _tree?.ClearAllHighlights();
            _route.Clear();
            ShowRoute(null, false);
        }

        /// <summary>
        /// Shows the tooltip and highlight for a talent. cur and draft stay 0 when the runtime is
        /// missing or has no entry for the id.
        /// </summary>
        private static void ShowHoverPreview(string id, bool pinned = false)
        {
            if (Player.m_localPlayer == null) return;
            if (!TalentRegistry.TryGet(id, out var def)) return;

            var rt = TalentRuntimeService.Get(Player.m_localPlayer);
            int cur = 0;
            int draft = 0;
            rt?.State.Ranks.TryGetValue(id, out cur);
            rt?.DraftRanks.TryGetValue(id, out draft);

            bool canUnlockNow = rt != null && TalentWindowSelectionController.CanUnlock(rt, def);
            // A route is kept only when the talent is pinned, cannot be unlocked yet, no build
            // preview is shown, and TryFind finds a path. For example, hovering without pinning
            // always clears it.
            if (!pinned || canUnlockNow || _buildPreview != null
                || !TalentRouteService.TryFind(Player.m_localPlayer, rt, id, _route, out _))
            {
                _route.Clear();
            }

            // Highlights are cleared before drawing, so only this talent and its route stay
            // marked.
            _tree.ClearAllHighlights();
            ShowRoute(rt, _route.Count > 0);
            _tree.SetHighlighted(id, true, Layout.SelectedNodeScale);

            if (_nodeRects != null && _nodeRects.TryGetValue(id, out var rt_))
            {
                // The tooltip is shown only when the talent has a node rect to anchor to; the clip
                // is then refreshed for it.
                _hoverTooltip?.ShowFor(def, rt_, cur, draft, canUnlockNow, CanTakeFirstStep(rt), pinned);
                _view.TreeClip?.InvalidateAlso();
            }
        }

        /// <summary>
        /// Finds the first talent on the route with no effective rank and reports whether it can be
        /// unlocked now. For example, for a route [A,B,C] with A ranked, the answer depends on B;
        /// an empty or fully ranked route gives false.
        /// </summary>
        private static bool CanTakeFirstStep(TalentRuntime rt)
        {
            if (rt == null) return false;
            foreach (string nodeId in _route)
            {
                if (rt.GetEffectiveRank(nodeId) > 0) continue;
                return TalentRegistry.TryGet(nodeId, out var def) && TalentWindowSelectionController.CanUnlock(rt, def);
            }
            return false;
        }

        /// <summary>
        /// When showing, it marks only route talents that still have rank 0, then hands the route
        /// to the paths view. When hiding, it clears the path route only if one was shown.
        /// </summary>
        private static void ShowRoute(TalentRuntime rt, bool show)
        {
            if (show)
            {
                foreach (string nodeId in _route)
                {
                    if (rt.GetEffectiveRank(nodeId) == 0)
                        _tree.SetOnRoute(nodeId);
                }
            }
            else if (!_routeShown)
            {
                return;
            }

            _routeShown = show;
            _paths?.SetRoute(show ? _route : null);
        }

        // Renders a saved build on the live tree without staging anything.
        public static void ShowBuildPreview(ResolvedBuild build)
        {
            // A null build hides any current preview instead of showing one.
            if (build == null) { HideBuildPreview(); return; }
            if (!IsOpen || _tree == null || _paths == null) return;
            _buildPreview = build;

            var rt = Player.m_localPlayer != null ? TalentRuntimeService.Get(Player.m_localPlayer) : null;
            _tree.SetBuildPreview(build.Ranks, build.NotFitting);
            _paths.SetBuildPreview(build.Ranks.Keys);
            // A build preview replaces any drawn unlock route.
            _route.Clear();
            ShowRoute(rt, false);
            Refresh();
        }

        public static void HideBuildPreview() => HideBuildPreview(true);

        /// <summary>
        /// The refresh flag lets callers skip the redraw; the public overload always passes true.
        /// </summary>
        private static void HideBuildPreview(bool refresh)
        {
            if (_buildPreview == null) return;
            _buildPreview = null;
            _tree?.ClearBuildPreview();
            _paths?.ClearBuildPreview();
            if (refresh && IsOpen) Refresh();
        }

        // Marks the nodes matching a search choice and focuses paths and halos on them.
        private static void ShowSearchMark(TalentSearchController.SearchChoice choice, IReadOnlyList<string> nodeIds)
        {
            if (!IsOpen || _tree == null || _paths == null) return;
            // A choice with no matching nodes removes the current mark instead.
            if (nodeIds == null || nodeIds.Count == 0)
            {
                HideSearchMark();
                return;
            }

            // A previous opened talent is forgotten first, so the new mark is not ended on its
            // account.
            _markOpened = null;
            _markNodes = nodeIds;
            _tree.SetSearchMark(nodeIds);
            _paths.SetSearchFocus(true);
            _halos.SetSearchFocus(true);
            TalentKeyHintsView.SetNextMatch(true);
            Refresh();

            // A choice that was not typed and hits a single node opens that talent.
            // The search is cleared first.
            if (choice.Kind != TalentSearchController.SearchChoiceKind.Typed && nodeIds.Count == 1)
            {
                _search?.Clear();
                _selection.SelectTalent(nodeIds[0]);
                _markOpened = nodeIds[0];
                // If SelectTalent did not leave the talent pinned, this ends the mark at once.
                EndMarkOfClosedTalent();
            }
        }

        // The mark lives only as long as the talent it opened stays pinned.
        private static void EndMarkOfClosedTalent()
        {
            if (_markOpened == null || _selection == null) return;
            // The mark survives only while its opened talent is still the pinned selection.
            if (_selection.Pinned && _selection.SelectedId == _markOpened) return;
            HideSearchMark();
        }

        private static void HideSearchMark() => HideSearchMark(true);

        private static void HideSearchMark(bool refresh)
        {
            // Cleared even when no mark exists, so a stale opened id never survives.
            _markOpened = null;
            if (_markNodes == null) return;
            _markNodes = null;
            _tree?.ClearSearchMark();
            _paths?.SetSearchFocus(false);
            _halos?.SetSearchFocus(false);
            TalentKeyHintsView.SetNextMatch(false);
            if (refresh && IsOpen) Refresh();
        }


        /// <summary>
        /// Jumps the content straight to the node and zeros scroll velocity, so inertia doesn't
        /// carry it away again.
        /// </summary>
        private static void CenterOnNode(string id)
        {
            var target = GetCenterTarget(id);
            if (target == null) return;

            _view.ContentRt.anchoredPosition = target.Value;
            if (_view.ScrollRect != null) _view.ScrollRect.velocity = Vector2.zero;
        }

        /// <summary>
        /// Computes the content position that centres a node, clamped so the content edge does not
        /// pass the viewport. For example, with scale 2 and TreeContentCentre (0,0), a node at
        /// (400,0) wants (-800,0). With content 1000 wide (2000 scaled) and a viewport 800 wide,
        /// maxX is 600, so the result clamps to (-600,0).
        /// </summary>
        private static Vector2? GetCenterTarget(string id)
        {
            if (_view == null || _view.ContentRt == null || _view.ViewportRt == null || _nodeRects == null)
                return null;

            if (!_nodeRects.TryGetValue(id, out var rt) || rt == null) return null;

            float scale = _view.ContentRt.localScale.x;
            Vector2 targetPos = -rt.anchoredPosition * scale + Layout.TreeContentCentre;

            float contentWidth = _view.ContentRt.sizeDelta.x * scale;
            float contentHeight = _view.ContentRt.sizeDelta.y * scale;
            float viewportWidth = _view.ViewportRt.rect.width;
            float viewportHeight = _view.ViewportRt.rect.height;

            float maxX = Mathf.Max(0f, (contentWidth - viewportWidth) * 0.5f);
            float maxY = Mathf.Max(0f, (contentHeight - viewportHeight) * 0.5f);

            targetPos.x = Mathf.Clamp(targetPos.x, -maxX, maxX);
            targetPos.y = Mathf.Clamp(targetPos.y, -maxY, maxY);

            return targetPos;
        }

        /// <summary>
        /// Asks for confirmation before committing staged ranks; nothing happens with no pending
        /// cost. The total adds the pending cost back to the points still free, e.g. 3 free with 2
        /// staged gives spent 2, total 5.
        /// </summary>
        private static void OnApplyClicked()
        {
            if (Player.m_localPlayer == null) return;
            int spent = TalentDraftService.GetPendingCost(Player.m_localPlayer);
            if (spent <= 0) return;
            int total = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer) + spent;

            _confirmDialog?.Show(
                TalentLocalization.Format("tt_ui_apply_confirm_text", spent, total),
                () => { _selection?.ApplyDraft(); });
        }

        private static void OnDraftApplied(IReadOnlyCollection<string> ids)
        {
            // Played unconditionally - applying is always a meaningful commit.
            TalentApplySound.Play();

            // The wave only plays for applied ids whose committed rank is now above zero.
            var player = Player.m_localPlayer;
            if (_wave == null || player == null) return;

            var rt = TalentRuntimeService.GetCached(player);
            if (rt == null) return;

            _wave.Play(ids, id => rt.State.Ranks.TryGetValue(id, out int rank) && rank > 0);
        }

        private static void OnResetDraftClicked()
        {
            _selection?.ResetDraft();
        }

        /// <summary>
        /// With no pending draft, the apply and reset buttons are hidden entirely (not merely
        /// disabled).
        /// </summary>
        private static void UpdateDraftButtonsInteractable()
        {
            bool hasDraft = TalentWindowSelectionController.HasPendingDraft();
            _view?.ApplyButton?.gameObject.SetActive(hasDraft);
            _view?.ResetButton?.gameObject.SetActive(hasDraft);
        }

        /// <summary>
        /// The stats and builds panels are mutually exclusive: opening stats hides the builds
        /// panel, and ToggleBuilds does the reverse.
        /// </summary>
        private static void ToggleStats()
        {
            if (Player.m_localPlayer == null) return;

            _statsOpen = !_statsOpen;
            _statsPanel?.SetVisible(_statsOpen);

            if (_statsOpen)
            {
                _buildsPanel?.SetVisible(false);
                var rt = TalentRuntimeService.Get(Player.m_localPlayer);
                if (rt != null) _statsPanel?.Refresh(rt);
            }
        }

        // Keyboard shortcuts while the deselect modifier is held: F focuses the
        // search, S saves the current build.
        private static void TickShortcuts()
        {
            if (!QuickSkillInput.IsDeselectHeld()) return;

            // Shortcuts are ignored while a confirm dialog, text dialog or build rename is taking
            // text or input.
            if (_confirmDialog != null && _confirmDialog.IsVisible) return;
            if (ValheimTextDialog.IsOpen) return;
            if (_buildsPanel != null && _buildsPanel.IsRenaming) return;

            if (ZInput.GetKeyDown(KeyCode.F))
            {
                _search?.Focus();
            }
            else if (ZInput.GetKeyDown(KeyCode.S) && _buildsPanel != null)
            {
                // Saving opens the builds panel first if needed, so the result is visible.
                if (!_buildsPanel.IsVisible) ToggleBuilds();
                _buildsPanel.SaveCurrent();
            }
        }

        /// <summary>
        /// Closes the builds panel if it is showing; otherwise it hides stats, shows the panel and
        /// fills it from the player's runtime.
        /// </summary>
        public static void ToggleBuilds()
        {
            if (Player.m_localPlayer == null || _buildsPanel == null) return;

            if (_buildsPanel.IsVisible)
            {
                _buildsPanel.SetVisible(false);
                return;
            }

            _statsOpen = false;
            _statsPanel?.SetVisible(false);
            _buildsPanel.SetVisible(true);
            var rt = TalentRuntimeService.Get(Player.m_localPlayer);
            if (rt != null) _buildsPanel.Refresh(rt);
        }

        private static void OnBuildApplyRequested(ResolvedBuild build)
        {
            if (Player.m_localPlayer == null || build == null) return;
            // When staging fails, the panel stays open and nothing is redrawn.
            if (!BuildImportService.TryStage(Player.m_localPlayer, build)) return;

            _buildsPanel?.SetVisible(false);
            Refresh();
        }

        /// <summary>
        /// Central redraw for the local player's runtime: points counter, tree layers, the open
        /// stats or builds panel, the pinned tooltip, and the draft buttons. It returns early when
        /// there is no player or runtime.
        /// </summary>
        private static void Refresh()
        {
            if (Player.m_localPlayer == null) return;
            var rt = TalentRuntimeService.Get(Player.m_localPlayer);
            if (rt == null) return;

            // Points counter - blinks while staged points await being applied.
            if (_view?.PointsText != null)
            {
                int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, rt);
                _view.PointsText.text = available.ToString();
                var baseColor = Theme.PlannedTextColor;
                BlinkingTextEffect.SetActive(
                    _view.PointsText,
                    TalentDraftService.HasPendingDraft(Player.m_localPlayer),
                    BlinkingTextEffect.Darken(baseColor, 0.55f),
                    baseColor,
                    Color.white,
                    5f);
            }

            // RefreshTree runs before the pinned preview below, so the tooltip reads freshly
            // updated node state.
            RefreshTree(rt, Player.m_localPlayer);

            if (_statsOpen)
            {
                _statsPanel?.Refresh(rt);
            }

            if (_buildsPanel != null && _buildsPanel.IsVisible)
            {
                _buildsPanel.Refresh(rt);
            }

            // Re-shows the pinned talent, so its tooltip and route reflect the new ranks.
            if (_selection != null && _selection.Pinned && !string.IsNullOrEmpty(_selection.SelectedId))
                ShowHoverPreview(_selection.SelectedId, true);

            UpdateDraftButtonsInteractable();
        }

        /// <summary>
        /// The parameterless form is the callback given to the apply wave; it fetches the runtime
        /// itself.
        /// </summary>
        private static void RefreshTree()
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            var rt = TalentRuntimeService.Get(player);
            if (rt != null) RefreshTree(rt, player);
        }

        private static void RefreshTree(TalentRuntime rt, Player player)
        {
            if (_treeState == null) return;

            // The tree state is computed once here, and then the nodes, halos and paths each
            // render from that same snapshot.
            _treeState.Update(TalentRegistry.All, rt, player);
            _tree.UpdateVisuals(_treeState);
            _halos.UpdateVisuals(_treeState);
            _paths.UpdateVisuals(_treeState);
        }

        private static string GetTalentDisplayName(TalentDefinition def)
        {
            if (def == null) return string.Empty;
            // Falls back to the raw id, then to an empty string, when no translation is available.
            return TalentLocalization.TranslateSmart(def.NameKey) ?? def.Id ?? string.Empty;
        }
    }
}
