/*
 * Builds and drives a Unity UI tooltip for one talent node. Build creates the hierarchy once under
 * a parent (title, star rank, cost token, description, up to five rank-progression rows, three
 * separators and an action button) and leaves it hidden. ShowFor fills the texts and rows for a
 * definition, then ResizeToContent sizes the root to its content, and PositionNearNode centers it
 * above the node and clamps it inside the parent. Each frame, Tick swaps the button between stage
 * and deselect as the hotkey changes, and UpdatePosition follows the node. A click raises one of
 * three events carrying the shown talent id. Fields such as _ctrlHeld, _keyGlyphRow,
 * _visibleRankRows and _costAmount are written while showing and read later by layout and Tick.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core;
using Integration;
using Jotunn.Managers;
using Talents.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Holds one tooltip instance; most public methods return early until Build has created Root.
    /// </summary>
    internal sealed class TalentHoverTooltip
    {
        /// <summary>
        /// Null until Build runs; Build returns at once when it is already set, so the hierarchy is
        /// created only once.
        /// </summary>
        public GameObject Root { get; private set; }

        /// <summary>
        /// Raised on a button click with neither the deselect nor the select-all modifier held; the
        /// argument is _currentId, which Hide resets to null.
        /// </summary>
        public event Action<string> SelectRequested;
        /// <summary>
        /// Raised when the select-all modifier is held on click and deselect is not.
        /// </summary>
        public event Action<string> SelectAllRequested;
        /// <summary>
        /// Raised when the deselect modifier is held on click; this check wins over select-all.
        /// </summary>
        public event Action<string> DeselectRequested;

        private Text _title;
        private Text _rankStars;
        private Text _desc;
        private RectTransform _rootRt;
        private RectTransform _parentRt;

        private RectTransform _titleRt;
        private RectTransform _rankStarsRt;

        private RectTransform _costTokenRt;
        private Text _costTokenText;

        private RectTransform _descRt;
        private RectTransform _unlockButtonRt;
        private Button _unlockButton;
        private Text _unlockButtonText;
        private CanvasGroup _cg;

        /// <summary>
        /// Cached by ShowFor so Tick can switch the button's interactable state without new data.
        /// </summary>
        private bool _canUnlock;
        private bool _canDeselect;
        private bool _pinned;
        /// <summary>
        /// Id of the definition last passed to ShowFor; every click event passes it on.
        /// </summary>
        private string _currentId;

        // Max number of rank rows the tooltip can show.
        private const int MaxRankRows = 5;

        /// <summary>
        /// Created once in Build and reused; rows beyond what a node needs are hidden rather than
        /// destroyed.
        /// </summary>
        private readonly Text[] _rankRows = new Text[MaxRankRows];
        private readonly RectTransform[] _rankRowRts = new RectTransform[MaxRankRows];
        /// <summary>
        /// Index 0 sits under the header, 1 above the rank rows, and 2 above the action button.
        /// </summary>
        private readonly RectTransform[] _separatorRts = new RectTransform[3];

        // How many rank rows the current tooltip content actually uses (content-driven sizing).
        private int _visibleRankRows;
        /// <summary>
        /// Set in ApplyTexts and read by LayoutTitleRow, which shows the cost token only when this
        /// is above zero.
        /// </summary>
        private int _costAmount;

        private TMPro.TMP_Text _keyGlyphs; // gamepad key glyphs, shown over the key row (gamepad only)
        /// <summary>
        /// Index of the rank row that carries the gamepad glyph overlay, or -1 when there is none;
        /// RowHeight adds the glyph height to that row.
        /// </summary>
        private int _keyGlyphRow = -1;

        /// <summary>
        /// Read from the default instances on each access, not cached.
        /// </summary>
        private static TalentUiLayout Layout => TalentUiLayout.Default;
        private static TalentUiTheme Theme => TalentUiTheme.Default;

        /// <summary>
        /// Creates the whole tooltip under parent. Positions set here are only initial;
        /// ResizeToContent lays everything out again on each show.
        /// </summary>
        public void Build(RectTransform parent)
        {
            if (Root != null) return;
            _parentRt = parent;

            Root = new GameObject("TalentHoverTooltip", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
            Root.transform.SetParent(parent, false);
            _rootRt = Root.GetComponent<RectTransform>();
            // Starts at the maximum height; ResizeToContent replaces the height with the measured
            // one.
            UiFactory.SetRect(_rootRt, UiFactory.Presets.Center, Vector2.zero,
                new Vector2(Layout.HoverTooltipWidth, Layout.HoverTooltipMaxHeight));
            // Top-left pivot: the root's top-left is the anchor point used for placement.
            _rootRt.pivot = new Vector2(0f, 1f);

            _cg = Root.GetComponent<CanvasGroup>();
            _cg.alpha = 1f;
            _cg.interactable = true;
            // With raycasts off, the tooltip never takes pointer input from the tree below, and
            // the button cannot receive pointer clicks; ShowFor turns this on only for a pinned
            // tooltip.
            _cg.blocksRaycasts = false;

            var img = Root.GetComponent<Image>();
            img.raycastTarget = false;
            img.sprite = GUIManager.Instance.GetSprite("text_field");
            img.type = Image.Type.Sliced;
            img.color = Theme.HoverTooltipBackground;

            // One padding value serves as the inset on all four sides and between the header
            // pieces.
            float pad = Layout.HoverTooltipPadding;

            // Single header row: title (left) ... star rank (right).
            // Title: at least one full line, word-wraps to its width.
            var (titleGo, title) = UiFactory.CreateTextStretchXTop(Root.transform, "Title", "",
                pad, pad + Layout.HoverTooltipStarsWidth + Layout.HoverTooltipTitleStarsGap, pad,
                Layout.HoverTooltipTitleHeight, GUIManager.Instance.AveriaSerifBold,
                Layout.HoverTooltipTitleFontSize, GUIManager.Instance.ValheimOrange, true, Color.black,
                new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
            // The right inset keeps the title clear of the stars box plus a gap, so the two never
            // overlap.
            _title = title; _titleRt = titleGo.GetComponent<RectTransform>();
            _title.raycastTarget = false;
            _title.alignment = TextAnchor.UpperLeft;
            _title.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Extra lines past the rect are cut off; LayoutTitleRow lets the rect grow to at most
            // two title lines.
            _title.verticalOverflow = VerticalWrapMode.Truncate;

            // Rank stars: same row as the title, right-aligned (Valheim yellow filled, muted empty).
            var (starsGo, stars) = UiFactory.CreateTextStretchXTop(Root.transform, "RankStars", "",
                pad, pad, pad, Layout.HoverTooltipTitleHeight,
                GUIManager.Instance.AveriaSerifBold, Layout.HoverTooltipTitleFontSize,
                Color.white, true, Color.black,
                new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
            _rankStars = stars; _rankStarsRt = starsGo.GetComponent<RectTransform>();
            // Pinned to the top-right corner in a fixed-width box, leaving the title the width to its left.
            _rankStarsRt.anchorMin = new Vector2(1f, 1f);
            _rankStarsRt.anchorMax = new Vector2(1f, 1f);
            _rankStarsRt.pivot = new Vector2(1f, 1f);
            _rankStarsRt.anchoredPosition = new Vector2(-pad, -pad);
            _rankStarsRt.sizeDelta = new Vector2(Layout.HoverTooltipStarsWidth, Layout.HoverTooltipTitleHeight);
            _rankStars.raycastTarget = false;
            _rankStars.alignment = TextAnchor.MiddleRight;
            // Overflow keeps all stars on one line instead of wrapping inside the fixed-width box.
            _rankStars.horizontalOverflow = HorizontalWrapMode.Overflow;
            _rankStars.verticalOverflow = VerticalWrapMode.Truncate;
            _rankStars.supportRichText = true;

            Color bananaOrange = GUIManager.Instance != null ? GUIManager.Instance.ValheimOrange : Theme.FallbackValheimOrange;
            // Placed by LayoutTitleRow under the title and hidden there when the cost is zero.
            var (tokenGo, _, tokenText) = UiFactory.CreateNumberToken(Root.transform, "CostToken",
                UiFactory.Presets.TopLeft, Vector2.zero, Layout.CostTokenSize,
                bananaOrange, GUIManager.Instance.AveriaSerifBold, Layout.CostTokenFontSize, Color.white);
            _costTokenRt = (RectTransform)tokenGo.transform;
            _costTokenText = tokenText;

            // Header block (title left / stars right) underlined by a separator; body follows below it.
            float afterTitle = pad + Layout.HoverTooltipTitleHeight + Layout.HoverTooltipTitleSpacing;
            // Separator positions passed here are placeholders; LayoutDescription, LayoutRankRows
            // and LayoutUnlockBlock set the real ones.
            _separatorRts[0] = BuildSeparator(0, afterTitle);

            // Description: single line by default, grows downward (content-driven).
            float descTop = afterTitle + Layout.HoverTooltipSeparatorHeight + Layout.HoverTooltipSeparatorGap;
            var (descGo, desc) = UiFactory.CreateTextStretchXTop(Root.transform, "Description", "",
                pad, pad, descTop,
                Layout.HoverTooltipMinBodyHeight, GUIManager.Instance.AveriaSerifBold,
                Layout.HoverTooltipBodyFontSize, Color.white, true, Color.black,
                new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
            _desc = desc; _descRt = descGo.GetComponent<RectTransform>();
            _desc.raycastTarget = false;
            _desc.alignment = TextAnchor.UpperLeft;
            _desc.horizontalOverflow = HorizontalWrapMode.Wrap;
            _desc.verticalOverflow = VerticalWrapMode.Truncate;
            _desc.supportRichText = true;

            float beforeRanks = descTop + Layout.HoverTooltipMinBodyHeight + Layout.HoverTooltipSeparatorGap;
            _separatorRts[1] = BuildSeparator(1, beforeRanks);

            // Rank progression rows: reserved up to MaxRankRows. Rows are activated/hidden per node and
            // laid out to their (possibly wrapping) content when shown.
            for (int i = 0; i < MaxRankRows; i++)
            {
                // Rows start at top 0 because LayoutRankRows stacks them from the measured
                // heights.
                var (rowGo, rowText) = UiFactory.CreateTextStretchXTop(Root.transform, $"RankRow_{i + 1}", "",
                    pad, pad, 0f,
                    Layout.HoverTooltipRankRowHeight, GUIManager.Instance.AveriaSerifBold,
                    Layout.HoverTooltipBodyFontSize, Color.white, true, Color.black,
                    new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
                _rankRows[i] = rowText;
                _rankRowRts[i] = rowGo.GetComponent<RectTransform>();
                _rankRows[i].raycastTarget = false;
                _rankRows[i].alignment = TextAnchor.UpperLeft;
                _rankRows[i].horizontalOverflow = HorizontalWrapMode.Wrap;
                _rankRows[i].verticalOverflow = VerticalWrapMode.Truncate;
                _rankRows[i].supportRichText = true;
                // Hidden until UpdateRankRows decides how many rows the node needs.
                rowGo.SetActive(false);
            }

            // Its real top depends on the final tooltip height and is set in LayoutUnlockBlock.
            _separatorRts[2] = BuildSeparator(2, 0f);

            // The button spans the inner width, tooltip width minus padding on both sides.
            var (btnGo, btn, label) = UiFactory.CreateButton(Root.transform, "UnlockButton",
                JotunnLocalization.T("tt_ui_stage"),
                UiFactory.Presets.TopLeft, Vector2.zero,
                new Vector2(Layout.HoverTooltipWidth - pad * 2f, Layout.HoverTooltipUnlockHeight));
            _unlockButton = btn;
            _unlockButtonText = label;
            _unlockButtonRt = btnGo.GetComponent<RectTransform>();
            _unlockButton.onClick.AddListener(OnActionButtonClicked);
            // Stays disabled until ShowFor supplies whether the node can be staged or deselected.
            _unlockButton.interactable = false;

            // Ends in the hidden state with id, pin and raycasts reset, the same as after a normal
            // hide.
            Hide();
        }

        /// <summary>
        /// Creates a thin, faint white line stretched between the side paddings; it ignores
        /// raycasts so it never blocks clicks.
        /// </summary>
        private RectTransform BuildSeparator(int index, float initialTop)
        {
            var sepGo = new GameObject($"Separator_{index}", typeof(RectTransform), typeof(Image));
            sepGo.transform.SetParent(Root.transform, false);
            var img = sepGo.GetComponent<Image>();
            img.raycastTarget = false;
            img.color = new Color(1f, 1f, 1f, 0.18f);
            var rt = sepGo.GetComponent<RectTransform>();
            UiFactory.SetStretchXTop(rt, Layout.HoverTooltipPadding, Layout.HoverTooltipPadding,
                initialTop, Layout.HoverTooltipSeparatorHeight);
            return rt;
        }

        /// <summary>Wires the tooltip's Unlock button to the gamepad A button and creates the key-glyph text
        /// (hidden until a key row is shown); returns the bind (for unbinding on hide).</summary>
        public UIGamePad BindGamepad()
        {
            // Before Build there is no button to bind, so null is returned.
            if (Root == null) return null;
            UIGamePad bind = GamepadHints.Bind(_unlockButton, "JoyButtonA", null, KeyCode.None);

            // Key glyphs over the key row: anchored at that row's bottom edge (see ShowKeyGlyphs).
            if (_keyGlyphs != null) return bind;
            // The glyph text is created only on the first successful call; later calls just return
            // a new bind.
            _keyGlyphs = GamepadHints.CreateText(Root.transform, "KeyGlyphs");
            // If creation yields nothing, glyphs are skipped; ShowKeyGlyphs then returns early and
            // no row reserves glyph space.
            if (_keyGlyphs == null) return bind;
            _keyGlyphs.alignment = TMPro.TextAlignmentOptions.Left;
            _keyGlyphs.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            _keyGlyphs.fontSize = Layout.HoverTooltipKeyGlyphFontSize;
            _keyGlyphs.gameObject.SetActive(false);
            return bind;
        }

        /// <summary>Show the key glyphs laid out over the bottom of a rank row; rowIndex -1 hides.</summary>
        private void ShowKeyGlyphs(int rowIndex, string glyphs)
        {
            // Reset first so that a missing glyph text or a rejected row leaves no row with extra
            // reserved height.
            _keyGlyphRow = -1;
            if (_keyGlyphs == null) return;
            // Needs a row index within the five rows and non-empty glyphs; a key row at index 5 or
            // above (never shown) hides the glyphs.
            bool show = rowIndex >= 0 && rowIndex < MaxRankRows && _rankRows[rowIndex] != null &&
                        !string.IsNullOrEmpty(glyphs);
            _keyGlyphs.gameObject.SetActive(show);
            if (!show) return;
            _keyGlyphRow = rowIndex;
            var rt = _keyGlyphs.rectTransform;
            // Parented to the row so the bottom anchor maps to the row's own bottom edge.
            rt.SetParent(_rankRows[rowIndex].transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            // Zero width with stretched anchors makes the glyphs span the row; the fixed height
            // matches the space RowHeight adds under the label.
            rt.sizeDelta = new Vector2(0f, Layout.HoverTooltipKeyGlyphHeight);
            _keyGlyphs.text = glyphs;
        }

        /// <summary>
        /// Height of a row is its preferred text height but never below the minimum row height,
        /// plus the glyph strip for the key row. With a minimum of 20, a two-line row measuring 36
        /// takes 36, and if it is the key row with a glyph height of 24 it takes 60.
        /// </summary>
        private float RowHeight(int i) =>
            Mathf.Max(Layout.HoverTooltipRankRowHeight, _rankRows[i].preferredHeight)
            + (i == _keyGlyphRow ? Layout.HoverTooltipKeyGlyphHeight : 0f);

        /// <summary>
        /// Re-translates the button label for the modifier state last seen by Tick, so a language
        /// change keeps stage or deselect as shown.
        /// </summary>
        public void ApplyLocalization()
        {
            if (_unlockButtonText != null)
                _unlockButtonText.text = JotunnLocalization.T(_ctrlHeld ? "tt_ui_deselect" : "tt_ui_stage");
        }
        /// <summary>Per-frame: flip stage/deselect with the deselect hotkey.</summary>
        public void Tick()
        {
            // While hidden, _ctrlHeld is not updated, so the next ShowFor uses the last state seen
            // while visible.
            if (Root == null || !Root.activeSelf) return;
            bool deselect = QuickSkillInput.IsDeselectHeld();
            // Acts only when the held state changes, so the label is not rewritten every frame.
            if (deselect == _ctrlHeld) return;
            _ctrlHeld = deselect;
            if (_unlockButtonText != null)
                _unlockButtonText.text = JotunnLocalization.T(deselect ? "tt_ui_deselect" : "tt_ui_stage");
            // Deselect mode enables the button only when staged ranks exist; stage mode uses the
            // unlock permission.
            if (_unlockButton != null) _unlockButton.interactable = deselect ? _canDeselect : _canUnlock;
        }
        /// <summary>
        /// Last deselect-hotkey state seen by Tick; drives the button label and which permission
        /// sets its interactable state.
        /// </summary>
        private bool _ctrlHeld;

        /// <summary>
        /// Reads the modifiers at click time rather than _ctrlHeld, checking deselect first, then
        /// select-all, then plain select.
        /// </summary>
        private void OnActionButtonClicked()
        {
            if (QuickSkillInput.IsDeselectHeld()) DeselectRequested?.Invoke(_currentId);
            else if (QuickSkillInput.IsSelectAllHeld()) SelectAllRequested?.Invoke(_currentId);
            else SelectRequested?.Invoke(_currentId);
        }

        /// <summary>Per-frame: follow the hovered node while shown so a node that moves does not desync
        /// the tooltip.</summary>
        public void UpdatePosition(RectTransform nodeRt)
        {
            // Does nothing while hidden or before Build, so callers may call it every frame
            // without checks.
            if (Root == null || !Root.activeSelf || _parentRt == null) return;
            PositionNearNode(nodeRt);
        }

        /// <summary>
        /// Hides the root and clears the id, pin and raycast blocking, so a later click cannot
        /// refer to the old node.
        /// </summary>
        public void Hide()
        {
            if (Root == null) return;
            Root.SetActive(false);
            _currentId = null;
            _pinned = false;
            if (_cg != null) _cg.blocksRaycasts = false;
        }

        /// <summary>getRank/committedRank feed the sector amplifier rows; a null getRank skips them.</summary>
        public void ShowFor(TalentDefinition def, RectTransform nodeRt, int currentRank, int stagedDelta,
                            Func<string, int> getRank, Func<string, int> committedRank,
                            bool canUnlock, bool pinned)
        {
            // Any missing input or an unbuilt tooltip makes this a silent no-op, leaving the
            // previous state as it was.
            if (Root == null || def == null || nodeRt == null || _parentRt == null) return;

            _currentId = def.Id;
            _canUnlock = canUnlock;
            // Deselect is allowed only when at least one rank is staged on top of the committed
            // rank.
            _canDeselect = stagedDelta > 0;
            _pinned = pinned;
            if (_unlockButton != null) _unlockButton.interactable = _ctrlHeld ? _canDeselect : _canUnlock;
            // Only a pinned tooltip takes pointer input, which lets the mouse reach the button.
            if (_cg != null) _cg.blocksRaycasts = pinned;

            Root.SetActive(true);

            // Order matters: texts and rows must be set before ResizeToContent reads preferred
            // heights, and the size must be final before PositionNearNode uses it to center and
            // clamp.
            ApplyTexts(def, currentRank, stagedDelta);
            UpdateRankRows(def, currentRank, stagedDelta, getRank, committedRank);

            ResizeToContent();
            PositionNearNode(nodeRt);
        }

        /// <summary>
        /// Fills title, stars, cost and description. A blank translated title falls back to the id;
        /// a blank description becomes empty, which makes LayoutDescription hide that block.
        /// </summary>
        private void ApplyTexts(TalentDefinition def, int currentRank, int stagedDelta)
        {
            string title = JotunnLocalization.TranslateSmart(def.NameKey);
            if (string.IsNullOrWhiteSpace(title)) title = def.Id;
            _title.text = title;

            _rankStars.text = FormatStars(currentRank, stagedDelta, def.MaxRank);

            // The cost depends only on the node tier.
            _costAmount = TalentPointBudgetService.CostFor(def.Tier);
            _costTokenText.text = _costAmount.ToString();

            string desc = JotunnLocalization.TranslateSmart(def.DescKey);
            _desc.text = string.IsNullOrWhiteSpace(desc) ? string.Empty : desc.Trim();
        }

        /// <summary>
        /// Shows one text row per display row, up to five. Display rows past the fifth are not
        /// shown.
        /// </summary>
        private void UpdateRankRows(TalentDefinition def, int currentRank, int stagedDelta, Func<string, int> getRank, Func<string, int> committedRank)
        {
            StatProgressionRow[] rows = BuildDisplayRows(def, getRank, committedRank, out int keyRow, out string keyGlyphs);
            // Values up to the staged rank are drawn unmuted, so staged ranks preview their
            // values.
            int visualRank = currentRank + stagedDelta;
            // Must run before the loop, because the loop reads _keyGlyphRow to give the key row
            // its label-only text.
            ShowKeyGlyphs(keyRow, keyGlyphs);

            _visibleRankRows = 0;

            for (int i = 0; i < MaxRankRows; i++)
            {
                if (_rankRows[i] == null) continue;
                if (i >= rows.Length)
                {
                    // Hidden rows lose their planned blink so it does not carry over to a later
                    // node.
                    BlinkingTextEffect.SetPlanned(_rankRows[i], false);
                    _rankRows[i].gameObject.SetActive(false);
                    continue;
                }

                _rankRows[i].gameObject.SetActive(true);
                _visibleRankRows++;
                _rankRows[i].color = Color.white;

                StatProgressionRow progression = rows[i];
                string prog = BuildColoredProgression(progression.Values, visualRank);
                // Minor-tier nodes and unlabelled rows show the progression alone, even when a
                // label exists.
                if (string.IsNullOrEmpty(progression.Label) || def.Tier == NodeTier.Minor)
                {
                    _rankRows[i].text = prog;
                }
                else
                {
                    // Labelled rows get an orange label with the progression on the next line; the
                    // gamepad key row shows only its label, with the key glyphs laid over it.
                    Color bananaOrange = GUIManager.Instance != null ? GUIManager.Instance.ValheimOrange : new Color(1f, 0.6f, 0.1f);
                    string orangeHex = "#" + ColorUtility.ToHtmlStringRGB(bananaOrange);
                    _rankRows[i].text = i == _keyGlyphRow
                        ? $"<color={orangeHex}>{progression.Label}</color>"
                        : $"<color={orangeHex}>{progression.Label}</color>\n{prog}";
                }

                // Planned rows blink to mark values that differ from the committed state.
                BlinkingTextEffect.SetPlanned(_rankRows[i], progression.Planned);
            }
        }

        /// <summary>
        /// Collects rows in a fixed order: the definition's own rows, then two rows per sector
        /// amplifier effect, then facts, then the key-binding row. With no extras the definition's
        /// array is returned as is.
        /// </summary>
        private static StatProgressionRow[] BuildDisplayRows(TalentDefinition def, Func<string, int> getRank, Func<string, int> committedRank,
            out int keyRow, out string keyGlyphs)
        {
            keyRow = -1;
            keyGlyphs = null;
            StatProgressionRow[] baseRows = def.GetStatProgressionRows();
            var extras = new List<StatProgressionRow>(3);

            // Sector amplifiers: count and subtotal of the sector's Minors, flagged as planned where they
            // differ from the committed ranks.
            if (getRank != null && def.Effects != null)
            {
                foreach (ITalentEffect effect in def.Effects)
                {
                    if (!(effect is ISectorAmplifierEffect amp))
                        continue;

                    // Computed twice, once from the working ranks and once from the committed
                    // ranks, so the two can be compared.
                    float subtotal = TalentRebuildService.GetSectorMinorSubtotal(getRank, def.SectorId, amp.CacheKey, out int count);
                    float committedSubtotal = TalentRebuildService.GetSectorMinorSubtotal(committedRank, def.SectorId, amp.CacheKey, out int committedCount);
                    // Planned flags are set only when a committed-rank source is given.
                    bool frozen = committedRank != null;
                    extras.Add(new StatProgressionRow
                    {
                        Label = JotunnLocalization.T("tt_ui_tooltip_amplified_label"),
                        Values = new[] { count.ToString() },
                        Planned = frozen && count != committedCount
                    });
                    extras.Add(new StatProgressionRow
                    {
                        Label = JotunnLocalization.T("tt_ui_tooltip_amplified_bonus_prefix") + " " + TalentStatLabels.GetLabel(amp.CacheKey),
                        Values = new[] { TalentStatLabels.FormatValue(amp.CacheKey, subtotal) },
                        Planned = frozen && !Mathf.Approximately(subtotal, committedSubtotal)
                    });
                }
            }

            // Each fact becomes a labelled row with a single value, never marked planned.
            if (TalentFacts.TryGet(def.Id, out var facts))
            {
                foreach (var f in facts)
                    extras.Add(new StatProgressionRow { Label = JotunnLocalization.T(f.LabelKey), Values = new[] { f.Value } });
            }

            // Key talents show their bind.
            var kb = KeyBindings.ForTalent(def.Id);
            if (kb != null)
            {
                // Gamepad: the row carries its glyphs as overlay data (ShowKeyGlyphs); keyboard: plain text.
                string gamepadGlyphs = ZInput.IsGamepadActive() ? kb.GamepadGlyphs() : null;
                if (!string.IsNullOrEmpty(gamepadGlyphs))
                {
                    // The key row's index is its future place in the combined array: with 2
                    // definition rows and 2 amplifier rows it becomes 4.
                    keyRow = baseRows.Length + extras.Count;
                    keyGlyphs = gamepadGlyphs;
                }
                extras.Add(new StatProgressionRow
                {
                    Label = JotunnLocalization.T("tt_ui_tooltip_key_label"),
                    Values = new[] { keyRow >= 0 ? string.Empty : KeyBindings.Format(kb.Keyboard.Value) }
                });
            }

            if (extras.Count == 0)
                return baseRows;

            var combined = new StatProgressionRow[baseRows.Length + extras.Count];
            Array.Copy(baseRows, combined, baseRows.Length);
            extras.CopyTo(combined, baseRows.Length);
            return combined;
        }

        /// <summary>
        /// Joins values with " / ", plain for indexes below the rank and muted above. Values
        /// ["5","10","15"] at rank 2 give "5 / 10 / " followed by 15 wrapped in the muted color.
        /// </summary>
        private static string BuildColoredProgression(string[] values, int currentRank)
        {
            if (values == null || values.Length == 0) return string.Empty;

            string mutedHex = Theme.StarsEmptyHex;
            var sb = new StringBuilder();
            for (int v = 0; v < values.Length; v++)
            {
                if (v > 0) sb.Append(" / ");
                if (v < currentRank)
                {
                    sb.Append(values[v]);
                }
                else
                {
                    sb.Append("<color=" + mutedHex + ">" + values[v] + "</color>");
                }
            }
            return sb.ToString();
        }

        // Content-driven sizing: rows report their real preferred height at the fixed width; the tooltip
        // is their sum + padding, clamped to [Min, Max].
        private void ResizeToContent()
        {
            if (_rootRt == null || _title == null || _desc == null) return;

            // Brings canvas layout and text up to date, so the preferred heights read below
            // reflect the texts just set.
            Canvas.ForceUpdateCanvases();

            float pad = Layout.HoverTooltipPadding;
            float sepH = Layout.HoverTooltipSeparatorHeight;
            float sepGap = Layout.HoverTooltipSeparatorGap;
            // Footer space: bottom padding, a gap, the separator, another gap and the button
            // height.
            float bottomReserve = pad + sepGap + sepH + sepGap + Layout.HoverTooltipUnlockHeight;

            float cursor = LayoutTitleRow(pad);
            // Measured before the description is placed, so the description's maximum height can
            // leave room for the rows.
            float rankRowsBlockH = MeasureRankRowsBlock(sepH, sepGap);
            cursor = LayoutDescription(pad, sepH, sepGap, cursor, rankRowsBlockH, bottomReserve);
            cursor = LayoutRankRows(pad, sepH, sepGap, cursor);

            // The height is kept between the minimum and maximum; the footer is then placed from
            // this clamped value.
            float total = Mathf.Clamp(cursor + bottomReserve, Layout.HoverTooltipMinHeight, Layout.HoverTooltipMaxHeight);
            _rootRt.sizeDelta = new Vector2(Layout.HoverTooltipWidth, total);

            LayoutUnlockBlock(pad, sepH, sepGap, total);
        }

        /// <summary>Title row plus the cost token below it (only when the node costs points); returns the
        /// height of this header block.</summary>
        private float LayoutTitleRow(float pad)
        {
            // At least one title line, growing with wrapped text.
            float titleH = Mathf.Max(Layout.HoverTooltipTitleHeight, _title.preferredHeight);
            // Capped at two lines.
            titleH = Mathf.Min(titleH, Layout.HoverTooltipTitleHeight * 2f);
            UiFactory.SetStretchXTop(_titleRt, pad, pad + Layout.HoverTooltipStarsWidth + Layout.HoverTooltipTitleStarsGap, pad, titleH);

            _rankStarsRt.anchoredPosition = new Vector2(-pad, -pad);
            // The stars box takes the title's height, so middle-right alignment keeps the stars
            // centered on a two-line title.
            _rankStarsRt.sizeDelta = new Vector2(Layout.HoverTooltipStarsWidth, titleH);

            float cursor = titleH;
            bool hasCost = _costAmount > 0;
            _costTokenRt.gameObject.SetActive(hasCost);
            if (hasCost)
            {
                // The y offset is negative because positions count downward from the top edge, one
                // gap below the title.
                _costTokenRt.anchoredPosition = new Vector2(pad, -(pad + titleH + Layout.CostTokenRowGap));
                cursor += Layout.CostTokenRowGap + Layout.CostTokenSize;
            }
            return cursor;
        }

        private float MeasureRankRowsBlock(float sepH, float sepGap)
        {
            // No visible rows means no separator and no row space at all.
            if (_visibleRankRows <= 0) return 0f;

            // Starts with gap, separator and gap, matching what LayoutRankRows adds before the
            // first row.
            float block = sepGap + sepH + sepGap;
            int counted = 0;
            for (int i = 0; i < MaxRankRows; i++)
            {
                if (_rankRows[i] == null || !_rankRows[i].gameObject.activeSelf) continue;
                block += RowHeight(i);
                // A gap is added between rows, not before the first one. Three rows of 20 with a
                // gap of 4, separator 1 and separator gap 6 give 6+1+6+60+8 = 81.
                if (counted > 0) block += Layout.HoverTooltipRankRowGap;
                counted++;
            }
            return block;
        }

        /// <summary>Lays the description block (if any) below the header block and returns its bottom
        /// edge. Space left below for rank rows and the unlock footer is kept out of its max height.</summary>
        private float LayoutDescription(float pad, float sepH, float sepGap, float titleH, float rankRowsBlockH,
            float bottomReserve)
        {
            bool hasDesc = !string.IsNullOrWhiteSpace(_desc.text);
            float cursor = pad + titleH + Layout.HoverTooltipTitleSpacing;

            // The header separator appears only when there is a description under it.
            _separatorRts[0].gameObject.SetActive(hasDesc);
            if (hasDesc)
            {
                UiFactory.SetStretchXTop(_separatorRts[0], pad, pad, cursor, sepH);
                cursor += sepH + sepGap;
            }

            float descH = 0f;
            if (hasDesc)
            {
                // Max height is whatever the maximum tooltip height leaves after the header, rank
                // rows and footer, but never below the minimum body height; the clamp then cuts
                // longer text through truncation.
                float descMax = Mathf.Max(Layout.HoverTooltipMinBodyHeight,
                    Layout.HoverTooltipMaxHeight - cursor - rankRowsBlockH - bottomReserve);
                descH = Mathf.Clamp(_desc.preferredHeight, Layout.HoverTooltipMinBodyHeight, descMax);
                UiFactory.SetStretchXTop(_descRt, pad, pad, cursor, descH);
            }
            _descRt.gameObject.SetActive(hasDesc);

            // With no description this is just padding, header and title spacing, so the rank rows
            // follow the header directly.
            return cursor + descH;
        }

        /// <summary>Lays the rank-progression separator and rows starting at cursor; returns the last row's
        /// bottom edge (cursor unchanged when no rows are shown).</summary>
        private float LayoutRankRows(float pad, float sepH, float sepGap, float cursor)
        {
            // Adds gap, separator and gap, then stacks each active row at its RowHeight, mirroring
            // MeasureRankRowsBlock.
            if (_visibleRankRows > 0 && _separatorRts[1] != null)
            {
                _separatorRts[1].gameObject.SetActive(true);
                cursor += sepGap;
                UiFactory.SetStretchXTop(_separatorRts[1], pad, pad, cursor, sepH);
                cursor += sepH + sepGap;

                for (int i = 0; i < MaxRankRows; i++)
                {
                    if (_rankRowRts[i] == null || !_rankRows[i].gameObject.activeSelf) continue;
                    float h = RowHeight(i);
                    UiFactory.SetStretchXTop(_rankRowRts[i], pad, pad, cursor, h);
                    cursor += h + Layout.HoverTooltipRankRowGap;
                }
                // Removes the gap added after the last row, so the cursor ends at that row's
                // bottom edge.
                cursor -= Layout.HoverTooltipRankRowGap; // last row adds no trailing gap
            }
            else if (_separatorRts[1] != null)
            {
                _separatorRts[1].gameObject.SetActive(false);
            }
            return cursor;
        }

        /// <summary>The footer block pins to the tooltip's bottom: the separator hugs the unlock button with
        /// a gap, regardless of how tall the header (title + description) grew.</summary>
        private void LayoutUnlockBlock(float pad, float sepH, float sepGap, float totalH)
        {
            if (_separatorRts[2] != null)
            {
                _separatorRts[2].gameObject.SetActive(true);
                // With total 200, padding 8, button 30, gap 6 and separator 1, the separator top
                // lands at 200-8-30-6-1 = 155.
                float sepTop = totalH - pad - Layout.HoverTooltipUnlockHeight - sepGap - sepH;
                UiFactory.SetStretchXTop(_separatorRts[2], pad, pad, sepTop, sepH);
            }
            if (_unlockButtonRt != null)
            {
                _unlockButtonRt.gameObject.SetActive(true);
                UiFactory.SetStretchXTop(_unlockButtonRt, pad, pad, totalH - pad - Layout.HoverTooltipUnlockHeight,
                    Layout.HoverTooltipUnlockHeight);
            }
        }

        /// <summary>
        /// Draws one star per rank: committed ones filled, staged ones in the planned color, the
        /// rest empty. Committed 1, delta 2, max 4 gives filled, planned, planned, empty. A
        /// negative delta shows no planned stars, because stars past the committed rank are drawn
        /// empty.
        /// </summary>
        private static string FormatStars(int committedRank, int stagedDelta, int max)
        {
            // Always draws at least one star; ranks outside 0..max are clamped.
            max = Mathf.Max(1, max);
            committedRank = Mathf.Clamp(committedRank, 0, max);
            int staged = Mathf.Clamp(committedRank + stagedDelta, 0, max);

            Color filled = GUIManager.Instance != null ? GUIManager.Instance.ValheimYellow : Theme.FallbackValheimYellow;
            string filledHex = "#" + ColorUtility.ToHtmlStringRGB(filled);

            var sb = new StringBuilder();
            for (int i = 0; i < max; i++)
            {
                if (i < committedRank)
                    sb.Append("<color=" + filledHex + ">★</color>");
                else if (i < staged)
                    sb.Append($"<color={Theme.StarsPlannedHex}>★</color>");
                else
                    sb.Append($"<color={Theme.StarsEmptyHex}>☆</color>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses sizeDelta for the size, so ResizeToContent must have run first for the current
        /// content.
        /// </summary>
        private void PositionNearNode(RectTransform nodeRt)
        {
            // Put the root's top-left at the node's center by world position (handles scaled parents).
            _rootRt.position = nodeRt.position;

            float tooltipWidth = _rootRt.sizeDelta.x;
            // Node height converted into the root's local units by the ratio of their world
            // scales.
            float nodeHeight = nodeRt.rect.height * nodeRt.lossyScale.y / _rootRt.lossyScale.y;
            var offset = Layout.HoverTooltipOffsetFromNode;

            // Then move it left by half its width and up by its height plus half the node's height, so the
            // tooltip sits centered above the node.
            float tooltipHeight = _rootRt.sizeDelta.y;
            // Since the pivot is top-left, moving up by the tooltip height plus half the node
            // height leaves the tooltip's bottom edge offset.y above the node's top edge.
            _rootRt.anchoredPosition += new Vector2(
                -tooltipWidth * 0.5f,
                nodeHeight * 0.5f + tooltipHeight + offset.y
            );

            // If it would clip the tree's bounding box, pull it back in.
            ClampToParent();
        }

        /// <summary>
        /// Treats anchoredPosition as relative to the parent's center, as set by the center preset
        /// in Build, so the parent's half size bounds the edges.
        /// </summary>
        private void ClampToParent()
        {
            if (_rootRt == null || _parentRt == null) return;

            float margin = Layout.HoverTooltipClampMargin;
            Vector2 parentHalf = _parentRt.rect.size * 0.5f;
            Vector2 s = _rootRt.sizeDelta;
            Vector2 p = _rootRt.anchoredPosition;

            // Root pivot is top-left: p.x is the left edge, p.y the top edge.
            p.x = Mathf.Clamp(p.x, -parentHalf.x + margin, parentHalf.x - margin - s.x);
            // The top edge must stay at least margin below the parent's top, and the top minus the
            // height must stay margin above the parent's bottom.
            p.y = Mathf.Clamp(p.y, -parentHalf.y + margin + s.y, parentHalf.y - margin);

            // Only the position changes; the size is never shrunk to fit.
            _rootRt.anchoredPosition = p;
        }
    }
}
