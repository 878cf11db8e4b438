/*
 * Builds and drives a floating card that describes one talent node: its name, rank stars, tier
 * cost, description, per-rank value rows, an optional key row and one action button. Build creates
 * every child once under a parent. ShowFor then fills the texts, turns pooled rank rows on or off,
 * stacks each section downward with a running top offset, clamps the card height and places the
 * card beside the node. UpdatePosition reuses the side chosen at show time, and Tick watches the
 * deselect modifier to relabel the button. A click raises one of three events carrying the shown
 * talent's id. Build must run first, since every public entry point except the event accessors
 * returns early while Root is null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core;
using Integration;
using M2Core.UI;
using Talents.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Keeps references to every child it creates so that each show can re-lay them out in place
    /// instead of rebuilding them.
    /// </summary>
    internal sealed class TalentHoverTooltip
    {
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
        /// The three action flags are set by ShowFor and read by UpdateButton; any one of them
        /// being true also makes _showButton true.
        /// </summary>
        private bool _canUnlock;
        private bool _canDeselect;
        private bool _canPlanWay;
        private bool _showButton;
        private bool _pinned;
        /// <summary>
        /// Id passed to the request events; Hide resets it to null.
        /// </summary>
        private string _currentId;
        /// <summary>
        /// Count of rank rows activated by UpdateRankRows; zero makes the layout skip the rank
        /// block and its separator.
        /// </summary>
        private int _visibleRankRows;
        /// <summary>
        /// Stays zero for talents in a sealed sector, which hides the cost token in LayoutTitleRow.
        /// </summary>
        private int _costAmount;
        /// <summary>
        /// Size of the rank-row pool; display rows past this count are never shown.
        /// </summary>
        private const int MaxRankRows = 5;
        private TMP_Text _keyGlyphs;
        /// <summary>
        /// Last observed state of the deselect modifier, so Tick relabels the button only when that
        /// state changes.
        /// </summary>
        private bool _ctrlHeld;
        /// <summary>
        /// Side latched by TooltipPlacement.Choose on show and reused by later repositioning.
        /// </summary>
        private TooltipPlacement.Spot _spot;

        public GameObject Root { get; private set; }
        public event Action<string> SelectRequested;
        public event Action<string> SelectAllRequested;
        public event Action<string> DeselectRequested;

        /// <summary>
        /// Read through a property on every access rather than cached in a field.
        /// </summary>
        private static TalentUiLayout Layout => TalentUiLayout.Default;
        private static TalentUiTheme Theme => TalentUiTheme.Default;

        public void Build(RectTransform parent)
        {
            // A second call does nothing and keeps the first parent.
            if (Root != null) return;
            _parentRt = parent;

            Root = new GameObject(
                "TalentHoverTooltip",
                typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
            Root.transform.SetParent(parent, false);
            _rootRt = Root.GetComponent<RectTransform>();
            UiFactory.SetRect(_rootRt, UiFactory.Presets.Center, Vector2.zero,
                new Vector2(Layout.HoverTooltipWidth, Layout.HoverTooltipMaxHeight));
            // Top-left pivot, so the card's localPosition is its top-left corner and every child
            // offset counts downward from the top edge.
            _rootRt.pivot = new Vector2(0f, 1f);

            _cg = Root.GetComponent<CanvasGroup>();
            _cg.alpha = 1f;
            _cg.interactable = true;
            // Off by default; ShowFor turns it on only for pinned cards and Hide turns it off
            // again, so an unpinned card lets pointer events reach what lies beneath it.
            _cg.blocksRaycasts = false;

            var bgImage = Root.GetComponent<Image>();
            bgImage.raycastTarget = false;
            bgImage.sprite = UiSprites.Get("text_field");
            bgImage.type = Image.Type.Sliced;
            bgImage.color = Theme.HoverTooltipBackground;

            var pad = Layout.HoverTooltipPadding;

            // Talent name on the left; rank stars on the right of the top row.
            {
                // The right inset reserves the stars column plus a gap, so a long name wraps
                // before it runs under the stars.
                var (obj, txt) = UiFactory.CreateTextStretchXTop(
                    Root.transform, "Title", "", pad,
                    pad + Layout.HoverTooltipStarsWidth + Layout.HoverTooltipTitleStarsGap, pad,
                    Layout.HoverTooltipTitleHeight,
                    UiTheme.Fonts.Body, Layout.HoverTooltipTitleFontSize,
                    UiTheme.Colors.Orange, true, Color.black,
                    new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
                _title = txt;
                _titleRt = obj.GetComponent<RectTransform>();
                _title.raycastTarget = false;
                // Upper-left inside the title box.
                _title.alignment = TextAnchor.UpperLeft;
                _title.horizontalOverflow = HorizontalWrapMode.Wrap;
                _title.verticalOverflow = VerticalWrapMode.Truncate;
            }
            {
                var (obj, txt) = UiFactory.CreateTextStretchXTop(
                    Root.transform, "RankStars", "",
                    pad, pad, pad,
                    Layout.HoverTooltipTitleHeight,
                    UiTheme.Fonts.Body, Layout.HoverTooltipTitleFontSize,
                    Color.white, true, Color.black,
                    new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
                _rankStars = txt;
                _rankStarsRt = obj.GetComponent<RectTransform>();
                // Anchored and pivoted at the top-right corner and offset by -pad on both axes, so
                // the stars sit inset from that corner at a fixed width.
                _rankStarsRt.anchorMin = new Vector2(1f, 1f);
                _rankStarsRt.anchorMax = new Vector2(1f, 1f);
                _rankStarsRt.pivot = new Vector2(1f, 1f);
                _rankStarsRt.anchoredPosition = new Vector2(-pad, -pad);
                _rankStarsRt.sizeDelta = new Vector2(Layout.HoverTooltipStarsWidth, Layout.HoverTooltipTitleHeight);
                _rankStars.raycastTarget = false;
                _rankStars.alignment = TextAnchor.MiddleRight;
                _rankStars.horizontalOverflow = HorizontalWrapMode.Overflow;
                _rankStars.verticalOverflow = VerticalWrapMode.Truncate;
                // Rich text is needed because FormatStars wraps every star in a color tag.
                _rankStars.supportRichText = true;
            }

            // Tier cost token, top-left.
            {
                // Created at the top-left origin; LayoutTitleRow moves it under the name row and
                // hides it when there is no cost.
                Color tok = UiTheme.Colors.Orange;
                var (obj, img, txt) = UiFactory.CreateNumberToken(
                    Root.transform, "CostToken", UiFactory.Presets.TopLeft,
                    Vector2.zero,
                    Layout.CostTokenSize, tok,
                    UiTheme.Fonts.Body, Layout.CostTokenFontSize, Color.white);
                _costTokenRt = (RectTransform)obj.transform;
                _costTokenText = txt;
            }

            // These positions only hold until the first ResizeToContent, which recomputes every
            // offset on each show.
            float cursorTop = pad + Layout.HoverTooltipTitleHeight + Layout.HoverTooltipTitleSpacing;

            // First separator position; Description occupies the rest of the
            // available tooltip/screen height below this point.
            _separatorRts[0] = BuildSeparator(0, cursorTop);
            float cursorBottom = cursorTop + Layout.HoverTooltipSeparatorHeight + Layout.HoverTooltipSeparatorGap;

            {
                var (obj, txt) = UiFactory.CreateTextStretchXTop(
                    Root.transform, "Description", "", pad, pad, cursorBottom,
                    Layout.HoverTooltipMinBodyHeight,
                    UiTheme.Fonts.Body, Layout.HoverTooltipBodyFontSize,
                    Color.white, true, Color.black,
                    new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
                _desc = txt;
                _descRt = obj.GetComponent<RectTransform>();
                _desc.raycastTarget = false;
                _desc.alignment = TextAnchor.UpperLeft;
                _desc.horizontalOverflow = HorizontalWrapMode.Wrap;
                _desc.verticalOverflow = VerticalWrapMode.Truncate;
                _desc.supportRichText = true;
            }

            // Initial position one gap below a minimum-height description.
            _separatorRts[1] = BuildSeparator(1, cursorBottom + Layout.HoverTooltipMinBodyHeight + Layout.HoverTooltipSeparatorGap);

            // Fixed pool of rank rows, created hidden and reused; UpdateRankRows decides how many
            // are active on each show.
            for (int i = 0; i < MaxRankRows; i++)
            {
                var (obj, txt) = UiFactory.CreateTextStretchXTop(
                    Root.transform, $"RankRow_{i + 1}", "", pad, pad,
                    0f, Layout.HoverTooltipRankRowHeight,
                    UiTheme.Fonts.Body, Layout.HoverTooltipBodyFontSize, Color.white,
                    true, Color.black,
                    new Vector2(Layout.StretchDummySize, Layout.StretchDummySize));
                _rankRows[i] = txt;
                _rankRowRts[i] = obj.GetComponent<RectTransform>();
                _rankRows[i].raycastTarget = false;
                _rankRows[i].alignment = TextAnchor.UpperLeft;
                _rankRows[i].horizontalOverflow = HorizontalWrapMode.Wrap;
                _rankRows[i].verticalOverflow = VerticalWrapMode.Truncate;
                _rankRows[i].supportRichText = true;
                obj.SetActive(false);
            }

            _separatorRts[2] = BuildSeparator(2, 0f); // position set on unlock

            // Width spans the card minus padding on both sides.
            var (uObj, uBtn, uTxt) = UiFactory.CreateButton(
                Root.transform, "UnlockButton", TalentLocalization.T("tt_ui_stage"),
                UiFactory.Presets.TopLeft, Vector2.zero,
                new Vector2(Layout.HoverTooltipWidth - pad * 2f, Layout.HoverTooltipUnlockHeight));
            _unlockButton = uBtn;
            _unlockButtonText = uTxt;
            _unlockButtonRt = uObj.GetComponent<RectTransform>();

            _unlockButton.onClick.AddListener(OnActionButtonClicked);
            // Starts disabled; UpdateButton sets the real state once ShowFor has computed the
            // flags.
            _unlockButton.interactable = false;

            // The card stays inactive until the first ShowFor.
            Hide();
        }

        /// <summary>
        /// Thin, translucent white bar stretched between the side paddings at the given top offset;
        /// the layout methods move it later.
        /// </summary>
        private RectTransform BuildSeparator(int index, float initialTop)
        {
            var obj = new GameObject($"Separator_{index}", typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(Root.transform, false);
            var bg = obj.GetComponent<Image>();
            bg.raycastTarget = false;
            bg.color = new Color(1f, 1f, 1f, 0.18f);
            var rt = obj.GetComponent<RectTransform>();
            UiFactory.SetStretchXTop(rt, Layout.HoverTooltipPadding, Layout.HoverTooltipPadding,
                initialTop, Layout.HoverTooltipSeparatorHeight);
            return rt;
        }

        /// <summary>
        /// Returns null before Build. The confirm button is bound on every call, but the glyph text
        /// is created only on the first call that succeeds, and the binding is returned even when
        /// that text could not be created.
        /// </summary>
        public UIGamePad BindGamepad()
        {
            if (Root == null) return null;
            // Button A on the confirm button; glyph text only exists once.
            UIGamePad gp = GamepadHints.Bind(_unlockButton, "JoyButtonA");
            if (_keyGlyphs != null) return gp;
            _keyGlyphs = GamepadHints.CreateText(Root.transform, "KeyGlyphs");
            if (_keyGlyphs == null) return gp;
            _keyGlyphs.alignment = TextAlignmentOptions.Left;
            _keyGlyphs.textWrappingMode = TextWrappingModes.NoWrap;
            _keyGlyphs.fontSize = Layout.HoverTooltipKeyGlyphFontSize;
            // Stays hidden until ShowKeyGlyphs finds a key row that has glyphs.
            _keyGlyphs.gameObject.SetActive(false);
            return gp;
        }

        /// <summary>
        /// Show <paramref name="glyphs"/> along the bottom of the <paramref name="rowIndex"/>
        /// rank row; hides the glyph text when no glyph plate exists or no row is in play.
        /// Reparented onto the row so the row's horizontal inset applies.
        /// </summary>
        private void ShowKeyGlyphs(int rowIndex, string glyphs)
        {
            // Reset before any early return, so RowHeight stops adding glyph height whenever the
            // glyphs are not shown.
            _keyGlyphRow = -1;
            if (_keyGlyphs == null) return;

            bool show = rowIndex >= 0 && rowIndex < MaxRankRows
                && _rankRows[rowIndex] != null && !string.IsNullOrEmpty(glyphs);
            _keyGlyphs.gameObject.SetActive(show);
            if (!show) return;

            _keyGlyphRow = rowIndex;
            var glyphRt = _keyGlyphs.rectTransform;
            // Parented with worldPositionStays false, so the anchors below are relative to the
            // row's rect.
            glyphRt.SetParent(_rankRows[rowIndex].transform, false);
            glyphRt.anchorMin = Vector2.zero;
            glyphRt.anchorMax = new Vector2(1f, 0f);
            glyphRt.pivot = Vector2.zero;
            glyphRt.anchoredPosition = Vector2.zero;
            // Stretches across the row's full width at its bottom edge with a fixed height;
            // RowHeight adds that same height to this row so the label above is not covered.
            glyphRt.sizeDelta = new Vector2(0f, Layout.HoverTooltipKeyGlyphHeight);
            _keyGlyphs.text = glyphs;
        }

        // Wrapped rows must not overlap the next row: each row is at least
        // one line tall and grows to fit its wrapped text.
        private float RowHeight(int i) =>
            Mathf.Max(Layout.HoverTooltipRankRowHeight, _rankRows[i].preferredHeight)
            + (i == _keyGlyphRow ? Layout.HoverTooltipKeyGlyphHeight : 0f);

        private readonly Text[] _rankRows = new Text[MaxRankRows];
        private readonly RectTransform[] _rankRowRts = new RectTransform[MaxRankRows];
        private readonly RectTransform[] _separatorRts = new RectTransform[3];
        /// <summary>
        /// -1 means no rank row currently carries the key glyphs.
        /// </summary>
        private int _keyGlyphRow = -1;

        /// <summary>
        /// Only the button label is refreshed here; the other texts pick up a new language on the
        /// next ShowFor.
        /// </summary>
        public void ApplyLocalization()
        {
            UpdateButton();
        }

        /// <summary>
        /// Does nothing while the card is hidden or unbuilt, and touches the button only when the
        /// deselect modifier changes state.
        /// </summary>
        public void Tick()
        {
            if (Root == null || !Root.activeSelf) return;
            bool held = QuickSkillInput.IsDeselectHeld();
            if (held == _ctrlHeld) return;
            _ctrlHeld = held;
            UpdateButton();
        }

        private void UpdateButton()
        {
            // Priority: a held deselect modifier wins, then plan-way, then the default stage
            // label.
            string key = _ctrlHeld ? "tt_ui_deselect" : _canPlanWay ? "tt_ui_plan_way" : "tt_ui_stage";
            if (_unlockButtonText != null)
                _unlockButtonText.text = TalentLocalization.T(key);
            if (_unlockButton != null)
                _unlockButton.interactable = _ctrlHeld
                    ? _canDeselect
                    : _canUnlock || _canPlanWay;
        }

        private void OnActionButtonClicked()
        {
            // Reads the modifiers live at click time rather than trusting _ctrlHeld. Deselect
            // wins; select-all is raised when its modifier is held or plan-way applies; otherwise
            // a plain select is raised.
            if (QuickSkillInput.IsDeselectHeld())
                DeselectRequested?.Invoke(_currentId);
            else if (QuickSkillInput.IsSelectAllHeld() || _canPlanWay)
                SelectAllRequested?.Invoke(_currentId);
            else SelectRequested?.Invoke(_currentId);
        }

        /// <summary>
        /// Does nothing while the card is hidden.
        /// </summary>
        public void UpdatePosition(RectTransform nodeRt)
        {
            if (Root == null || !Root.activeSelf) return;
            if (_parentRt == null) return;

            // Re-position without re-rolling the side choice (keeps the card
            // from flipping while the cursor moves around the node).
            PositionNearNode(nodeRt, choose: false);
        }

        /// <summary>
        /// Clears the shown id and pinned state and stops raycast blocking, so a hidden card cannot
        /// intercept input.
        /// </summary>
        public void Hide()
        {
            if (Root == null) return;
            Root.SetActive(false);
            _currentId = null;
            _pinned = false;
            if (_cg != null) _cg.blocksRaycasts = false;
        }

        /// <summary>
        /// Show the tooltip beside <paramref name="nodeRt"/>. Content on the
        /// left (name, description, per-rank effect), rank stars top-right,
        /// tier cost token + unlock button below. <paramref name="currentRank"/>
        /// is the committed persisted rank; <paramref name="stagedDelta"/>
        /// is the live preview layer.
        /// </summary>
        public void ShowFor(TalentDefinition def, RectTransform nodeRt,
            int currentRank, int stagedDelta,
            bool canUnlock, bool canPlanWay, bool pinned)
        {
            // Invalid input leaves the card in whatever state it was in before.
            if (Root == null || def == null || nodeRt == null) return;
            if (_parentRt == null) return;

            _currentId = def.Id;
            _canUnlock = canUnlock;
            // Deselect is offered only when at least one rank is staged on top of the committed
            // rank.
            _canDeselect = stagedDelta > 0;
            // Plan-way applies only when a direct unlock is impossible, the caller allows it and a
            // gamepad is the active input.
            _canPlanWay = !canUnlock && canPlanWay && ZInput.IsGamepadActive();
            _pinned = pinned;    // only then may the cursor enter the card

            // Also decides whether ResizeToContent reserves room at the bottom for the separator
            // and button.
            _showButton = _canUnlock || _canDeselect || _canPlanWay;
            UpdateButton();

            if (_cg != null) _cg.blocksRaycasts = pinned;

            // The steps below must run in this order: ApplyTexts sets the texts and _costAmount,
            // UpdateRankRows sets the active rows and _visibleRankRows, ResizeToContent measures
            // all of them and sets the card size, and PositionNearNode reads that size.
            Root.SetActive(true);

            ApplyTexts(def, currentRank, stagedDelta);
            UpdateRankRows(def, currentRank, stagedDelta);
            ResizeToContent();
            PositionNearNode(nodeRt, choose: true);
        }

        private void ApplyTexts(TalentDefinition def, int currentRank, int stagedDelta)
        {
            // A sealed sector shows the sector's display name and a sealed message in place of the
            // talent, with no stars and no cost.
            if (SectorRegistry.IsLocked(def.SectorId))
            {
                _title.text = SectorRegistry.Get(def.SectorId).DisplayName;
                _rankStars.text = string.Empty;
                _costAmount = 0;
                _costTokenText.text = string.Empty;
                _desc.text = TalentLocalization.T("tt_ui_sector_sealed");
                return;
            }

            string name = TalentLocalization.TranslateSmart(def.NameKey);
            // Falls back to the raw id when the translation comes back blank.
            if (string.IsNullOrWhiteSpace(name)) name = def.Id;
            _title.text = name;

            _rankStars.text = FormatStars(currentRank, stagedDelta, def.MaxRank);

            // Cost
            _costAmount = TalentPointBudgetService.CostFor(def.Tier);
            _costTokenText.text = _costAmount.ToString();

            string rawDesc = TalentLocalization.TranslateSmart(def.DescKey);
            // A blank description becomes empty, which LayoutDescription hides together with the
            // first separator.
            _desc.text = string.IsNullOrWhiteSpace(rawDesc) ? string.Empty : rawDesc.Trim();
        }

        private void UpdateRankRows(TalentDefinition def, int currentRank, int stagedDelta)
        {
            // Controller key glyphs ride the bottom line of the KEY row,
            // which then shows only its label.
            int keyRow = -1;
            string keyGlyphs = null;
            int statRows = 0;
            var rows = SectorRegistry.IsLocked(def.SectorId)
                ? Array.Empty<StatProgressionRow>()
                : BuildDisplayRows(def, out keyRow, out keyGlyphs, out statRows);
            // Ranks at or below this count are drawn bright. For example, committed 1 with 2
            // staged gives 3, so the first three values of each row are bright.
            int previewRank = currentRank + stagedDelta;
            // Must run before the loop, which compares each row index with the _keyGlyphRow set
            // here.
            ShowKeyGlyphs(keyRow, keyGlyphs);
            _visibleRankRows = 0;

            for (int i = 0; i < MaxRankRows; i++)
            {
                if (_rankRows[i] == null) continue;
                // Rows past the built count are hidden; built rows past MaxRankRows are never
                // reached.
                if (i >= rows.Length)
                {
                    _rankRows[i].gameObject.SetActive(false);
                    continue;
                }

                _rankRows[i].gameObject.SetActive(true);
                _visibleRankRows++;
                _rankRows[i].color = Color.white;
                var progressionRow = rows[i];
                string progression = BuildColoredProgression(progressionRow.Values, previewRank);
                // Stat rows of non-keystone talents show the numbers only.
                if (string.IsNullOrEmpty(progressionRow.Label)
                    || (def.Tier != NodeTier.Keystone && i < statRows))
                {
                    _rankRows[i].text = progression;
                    continue;
                }

                // Stat label on its own line above the numbers, orange like the
                // nodes' cost labels.
                Color labelOrange = UiTheme.Colors.Orange;
                // Color tag built from the theme color's RGB, with alpha dropped.
                string orangeTag = "#" + ColorUtility.ToHtmlStringRGB(labelOrange);
                // The glyph-carrying key row shows only its label, since its value is empty and
                // the glyph strip fills its bottom line.
                _rankRows[i].text = i == _keyGlyphRow
                    ? "<color=" + orangeTag + ">" + progressionRow.Label + "</color>"
                    : "<color=" + orangeTag + ">" + progressionRow.Label + "</color>\n" + progression;
            }
        }

        /// <summary>
        /// Build the stat rows shown under the description, followed by the
        /// talent's fact rows and, when the talent has a key bound, a KEY row
        /// showing the live binding (controller glyphs when a gamepad is active,
        /// the keyboard key otherwise).
        /// </summary>
        private static StatProgressionRow[] BuildDisplayRows(
            TalentDefinition def, out int keyRow, out string keyGlyphs, out int statRows)
        {
            // Rows come out in a fixed order: stat rows, then fact rows, then the key row last.
            // statRows reports how many leading rows are stats.
            keyRow = -1;
            keyGlyphs = null;
            var baseRows = def.GetStatProgressionRows();
            statRows = baseRows.Length;

            // Fact rows, appended after the stat progression.
            var decision = new List<StatProgressionRow>(3);
            if (TalentFacts.TryGet(def, out var decisionFacts))
                foreach (var f in decisionFacts)
                    decision.Add(new StatProgressionRow
                    {
                        Label = f.LabelArg == null
                            ? TalentLocalization.T(f.LabelKey)
                            : StatFormat.Apply(TalentLocalization.T(f.LabelKey), new[] { f.LabelArg }),
                        Values = new[] { f.Value }
                    });

            // Key row for talents with a bound key.
            var key = KeyBindings.ForTalent(def.Id);
            // A bound key always adds a row. With gamepad glyphs, its index is recorded and its
            // value left empty; otherwise the value is the formatted keyboard key. For example, 2
            // stat rows and 1 fact row give keyRow 3.
            if (key != null)
            {
                string glyphs = ZInput.IsGamepadActive() ? key.GamepadGlyphs() : null;
                if (!string.IsNullOrEmpty(glyphs))
                {
                    keyRow = baseRows.Length + decision.Count;
                    keyGlyphs = glyphs;
                }
                decision.Add(new StatProgressionRow
                {
                    Label = TalentLocalization.T("tt_ui_tooltip_key_label"),
                    Values = new[] { keyRow >= 0 ? string.Empty : KeyBindings.Format(key.Keyboard.Value) }
                });
            }

            // With no extra rows, the stat array is returned as is, without copying.
            if (decision.Count == 0) return baseRows;

            var display = new StatProgressionRow[baseRows.Length + decision.Count];
            Array.Copy(baseRows, display, baseRows.Length);
            decision.CopyTo(display, baseRows.Length);
            return display;
        }

        /// <summary>
        /// Joins values with " / ", leaving indices below currentRank plain and dimming the rest.
        /// For example, values {"1","2","3"} at rank 1 give "1 / &lt;dim&gt;2&lt;/dim&gt; /
        /// &lt;dim&gt;3&lt;/dim&gt;"; a rank of zero or less dims them all.
        /// </summary>
        private static string BuildColoredProgression(string[] values, int currentRank)
        {
            if (values == null || values.Length == 0) return string.Empty;
            string emptyHex = Theme.StarsEmptyHex;

            // Values up to the given rank stay bright; later ones are dimmed.
            var sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                    sb.Append(" / ");
                if (i < currentRank)
                    sb.Append(values[i]);
                else
                    sb.Append("<color=").Append(emptyHex).Append(">").Append(values[i]).Append("</color>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compute a target tooltip height from the visible rows, then clamp it
        /// to the layout's minimum and maximum height. Description absorbs
        /// remaining space; rank rows and key glyphs stay fixed.
        /// </summary>
        private void ResizeToContent()
        {
            // Order matters: the rank block is measured before the description is placed, because
            // the description's cap depends on it, and the unlock block is placed only after the
            // final height is known.
            if (_rootRt == null || _title == null || _desc == null) return;

            // Ensure layout has settled before reading preferredHeight.
            Canvas.ForceUpdateCanvases();

            float pad = Layout.HoverTooltipPadding;
            float sepH = Layout.HoverTooltipSeparatorHeight;
            float sepGap = Layout.HoverTooltipSeparatorGap;
            // With a button, the bottom keeps pad plus a gap, separator, gap and button height;
            // without one, it keeps only pad.
            float bottomReserve = _showButton
                ? pad + sepGap + sepH + sepGap + Layout.HoverTooltipUnlockHeight
                : pad;
            float titleRowH = LayoutTitleRow(pad);
            float rankRowsH = MeasureRankRowsBlock(sepH, sepGap);
            float descBottom = LayoutDescription(pad, sepH, sepGap, titleRowH, rankRowsH, bottomReserve);
            descBottom = LayoutRankRows(pad, sepH, sepGap, descBottom);
            // Content taller than the maximum is cut at the maximum height; the bottom block is
            // still anchored to that clamped height.
            float targetH = Mathf.Clamp(
                descBottom + bottomReserve,
                Layout.HoverTooltipMinHeight,
                Layout.HoverTooltipMaxHeight);
            _rootRt.sizeDelta = new Vector2(Layout.HoverTooltipWidth, targetH);
            // Placed from the clamped total height, so it must follow the sizeDelta assignment.
            LayoutUnlockBlock(pad, sepH, sepGap, targetH);
        }

        /// <summary>Title + stars + optional cost row; returns its height.</summary>
        private float LayoutTitleRow(float pad)
        {
            // Height of at least one title line and at most two. For example, a name wanting three
            // lines is cut to two.
            float titleH = Mathf.Max(Layout.HoverTooltipTitleHeight, _title.preferredHeight);
            titleH = Mathf.Min(titleH, Layout.HoverTooltipTitleHeight * 2f);
            UiFactory.SetStretchXTop(_titleRt, pad,
                pad + Layout.HoverTooltipStarsWidth + Layout.HoverTooltipTitleStarsGap,
                pad, titleH);
            _rankStarsRt.anchoredPosition = new Vector2(-pad, -pad);
            // Stars take the same height as the title so both stay vertically aligned.
            _rankStarsRt.sizeDelta = new Vector2(Layout.HoverTooltipStarsWidth, titleH);

            float result = titleH;
            bool hasCost = _costAmount > 0;
            _costTokenRt.gameObject.SetActive(hasCost);
            if (hasCost)
            {
                // Left edge, below the name/stars row.
                _costTokenRt.anchoredPosition = new Vector2(pad, -(pad + titleH + Layout.CostTokenRowGap));
                result += Layout.CostTokenRowGap + Layout.CostTokenSize;
            }
            return result;
        }

        /// <summary>Height of every visible rank row with gaps, plus the separator above them.</summary>
        private float MeasureRankRowsBlock(float sepH, float sepGap)
        {
            // No visible rows means no separator either, so the block contributes nothing.
            if (_visibleRankRows <= 0) return 0f;
            // Separator with a gap above and below, then rows with one gap between neighbours. For
            // example, two rows give sepGap+sepH+sepGap+h0+h1+rowGap. This must match what
            // LayoutRankRows places.
            float h = sepGap + sepH + sepGap;
            int shown = 0;
            for (int i = 0; i < MaxRankRows; i++)
            {
                if (_rankRows[i] == null || !_rankRows[i].gameObject.activeSelf)
                    continue;
                h += RowHeight(i);
                if (shown > 0) h += Layout.HoverTooltipRankRowGap;
                shown++;
            }

            return h;
        }

        /// <summary>Places the description; returns its bottom edge (the cursor).</summary>
        private float LayoutDescription(float pad, float sepH, float sepGap,
            float titleH, float rankRowsBlockH, float bottomReserve)
        {
            bool hasDesc = !string.IsNullOrWhiteSpace(_desc.text);
            // titleH already includes the cost token row when there is a cost.
            float contentTop = pad + titleH + Layout.HoverTooltipTitleSpacing;
            _separatorRts[0].gameObject.SetActive(hasDesc);
            float cursor;
            if (hasDesc)
            {
                UiFactory.SetStretchXTop(_separatorRts[0], pad, pad, contentTop, sepH);
                cursor = contentTop + sepH + sepGap;
            }
            else
            {
                cursor = contentTop;
            }
            float descHeight = 0f;
            if (hasDesc)
            {
                // Space left under the maximum card height after the content above, the rank block
                // and the bottom reserve, but never less than the minimum body height. For
                // example, max 600, cursor 80, rank block 150 and reserve 70 give 300.
                float viewportCap = Mathf.Max(
                    Layout.HoverTooltipMinBodyHeight,
                    Layout.HoverTooltipMaxHeight - cursor - rankRowsBlockH - bottomReserve);
                // Longer text is cut to the cap by the Truncate overflow mode set in Build.
                descHeight = Mathf.Clamp(
                    _desc.preferredHeight,
                    Layout.HoverTooltipMinBodyHeight,
                    viewportCap);
                UiFactory.SetStretchXTop(_descRt, pad, pad, cursor, descHeight);
            }
            _descRt.gameObject.SetActive(hasDesc);
            // With no description, this is just the top of the content area, so the rank rows move
            // up.
            return cursor + descHeight;
        }

        /// <summary>Places the separator above the rank rows and the rows themselves; returns the bottom edge.</summary>
        private float LayoutRankRows(float pad, float sepH, float sepGap, float cursor)
        {
            if (_visibleRankRows > 0 && _separatorRts[1] != null)
            {
                _separatorRts[1].gameObject.SetActive(true);
                // Separator one gap below the description's bottom edge.
                float sep1Top = cursor + sepGap;
                UiFactory.SetStretchXTop(_separatorRts[1], pad, pad, sep1Top, sepH);
                cursor = sep1Top + sepH + sepGap;

                for (int i = 0; i < MaxRankRows; i++)
                {
                    if (_rankRowRts[i] == null || !_rankRows[i].gameObject.activeSelf)
                        continue;
                    float rowH = RowHeight(i);
                    UiFactory.SetStretchXTop(_rankRowRts[i], pad, pad, cursor, rowH);
                    cursor += rowH + Layout.HoverTooltipRankRowGap;
                }
                // Removes the gap added after the last row, keeping the total equal to
                // MeasureRankRowsBlock.
                cursor -= Layout.HoverTooltipRankRowGap;
            }
            else
            {
                _separatorRts[1]?.gameObject.SetActive(false);
            }

            return cursor;
        }

        /// <summary>Positions the separator + unlock button, inset from the card bottom.</summary>
        private void LayoutUnlockBlock(float pad, float sepH, float sepGap, float totalH)
        {
            // Button top offset so that its bottom sits pad above the card's bottom edge.
            float buttonY = totalH - pad - Layout.HoverTooltipUnlockHeight;

            if (_separatorRts[2] != null)
            {
                _separatorRts[2].gameObject.SetActive(_showButton);
                // Positioned even when hidden, so it is already in place if the button later
                // appears.
                UiFactory.SetStretchXTop(_separatorRts[2], pad, pad,
                    buttonY - sepGap - sepH, sepH);
            }

            if (_unlockButtonRt != null)
            {
                _unlockButtonRt.gameObject.SetActive(_showButton);
                UiFactory.SetStretchXTop(_unlockButtonRt, pad, pad, buttonY,
                    Layout.HoverTooltipUnlockHeight);
            }
        }

        private static string FormatStars(int committedRank, int stagedDelta, int max)
        {
            // At least one star is drawn, and the committed rank is kept within 0..max.
            max = Mathf.Max(1, max);
            committedRank = Mathf.Clamp(committedRank, 0, max);
            // For example, committed 1, staged 2 and max 5 give one committed star, two planned
            // stars and two empty ones. A negative delta cannot recolor committed stars, because
            // the committed test comes first.
            int preview = Mathf.Clamp(committedRank + stagedDelta, 0, max);
            Color yellow = UiTheme.Colors.Yellow;
            string committedHex = "#" + ColorUtility.ToHtmlStringRGB(yellow);
            var sb = new StringBuilder();
            for (int i = 0; i < max; i++)
            {
                if (i < committedRank)
                    sb.Append("<color=").Append(committedHex).Append(">★</color>");
                else if (i < preview)
                    sb.Append("<color=").Append(Theme.StarsPlannedHex).Append(">★</color>");
                else
                    sb.Append("<color=").Append(Theme.StarsEmptyHex).Append(">☆</color>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Position the card beside <paramref name="nodeRt"/> and clamp it
        /// to the tree viewport. When <paramref name="choose"/> is true the
        /// side is re-evaluated and latched; otherwise the latched side is
        /// reused so moving the cursor does not flip the card's orientation.
        /// </summary>
        private void PositionNearNode(RectTransform nodeRt, bool choose)
        {
            // Work in the parent's local space.
            Vector2 nodeLocal = _parentRt.InverseTransformPoint(nodeRt.position);
            // Half the node height converted into parent units by the ratio of scales. For
            // example, height 100, node scale 0.5 and parent scale 0.25 give 50*2 = 100.
            float nodeHalfH = nodeRt.rect.height * 0.5f
                * nodeRt.lossyScale.y / _parentRt.lossyScale.y;

            // TooltipPlacement owns the side choice and clamp geometry.
            Vector2 nodeAnchored = nodeRt.anchoredPosition;
            float clampMargin = Layout.HoverTooltipClampMargin;
            Rect parentRect = _parentRt.rect;
            // Allowed area is the parent rect adjusted by the tree content insets and shrunk by
            // the clamp margin on every side.
            Vector2 contentMin = parentRect.min + Layout.TreeContentInsetMin
                + new Vector2(clampMargin, clampMargin);
            Vector2 contentMax = parentRect.max + Layout.TreeContentInsetMax
                - new Vector2(clampMargin, clampMargin);

            // Uses the size just set by ResizeToContent, so this method must run after it.
            Vector2 tooltipSize = _rootRt.sizeDelta;
            float gap = Layout.HoverTooltipOffsetFromNode.y;
            // Only a fresh show picks a side; cursor-driven repositioning keeps the latched side.
            if (choose)
                _spot = TooltipPlacement.Choose(
                    nodeLocal.x, nodeLocal.y, nodeHalfH,
                    nodeAnchored.x, nodeAnchored.y, tooltipSize.x, tooltipSize.y,
                    gap, contentMin.x, contentMin.y, contentMax.x, contentMax.y);
            var (anchorX, anchorY) = TooltipPlacement.At(
                _spot, nodeLocal.x, nodeLocal.y, nodeHalfH,
                nodeAnchored.x, nodeAnchored.y, tooltipSize.x, tooltipSize.y, gap);

            // With the top-left pivot, the returned point becomes the card's top-left corner in
            // parent space.
            _rootRt.localPosition = new Vector3(anchorX, anchorY, 0f);
        }
    }
}
