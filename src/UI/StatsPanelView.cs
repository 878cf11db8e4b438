using System;
using System.Collections.Generic;
using Talents.Shared;                       // StatCatalog / TalentStatLabels / StatGroup.
using M2Core.UI;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace UI
{
    /// <summary>
    /// Player-stats sheet for one talent tree: a two-column table of every stat id that the
    /// Minor and Mid effects touch, grouped by <see cref="StatGroup"/>. Each row shows
    /// the planned value through <see cref="BlinkingTextEffect"/>.
    ///
    /// Source of truth: <see cref="StatCatalog"/> in <c>Talents.Shared</c>.
    /// Formatting rules live in <see cref="TalentStatLabels"/>.
    /// </summary>
    internal sealed class StatsPanelView
    {
        // Left column of the two-column layout: the first this many group headers go left,
        // the rest go right.
        private const int LeftColumnGroups = 2;

        /// <summary>
        /// Order matters here. The first LeftColumnGroups entries (Offense, Defense) fill the left
        /// column and the rest fill the right, so reordering or inserting an entry moves groups
        /// between columns.
        /// </summary>
        private static readonly (StatGroup Group, string HeaderKey)[] GroupHeaders =
        {
            (StatGroup.Offense, "tt_ui_stats_offense"),
            (StatGroup.Defense, "tt_ui_stats_defense"),
            (StatGroup.Stamina, "tt_ui_stats_stamina"),
            (StatGroup.Eitr, "tt_ui_stats_eitr"),
            (StatGroup.Utility, "tt_ui_stats_utility"),
        };

        private readonly List<(Text Text, string HeaderKey)> _headers =
            new List<(Text, string)>(GroupHeaders.Length);
        private readonly List<(Text Name, Text Value)> _rows =
            new List<(Text, Text)>(MinorEffects.All.Length + MidTypes.All.Length);
        private readonly List<string> _rowKeys =
            new List<string>(MinorEffects.All.Length + MidTypes.All.Length);
        private readonly List<int> _rowColumns =
            new List<int>(MinorEffects.All.Length + MidTypes.All.Length);
        private readonly List<int> _headerColumns = new List<int>(4);
        private readonly List<string> _allTalentIds = new List<string>();

        private GameObject _root;
        private Text _title;
        private TalentUiLayout _layout;
        private RectTransform _sepRt;
        private float _labelW;

        public GameObject Root => _root;
        public bool IsVisible => _root != null && _root.activeSelf;

        public void Build(RectTransform panelRect, TalentUiLayout layout)
        {
            _root = new GameObject("StatsPanelView", typeof(RectTransform));
            _root.transform.SetParent(panelRect, false);
            _layout = layout;

            float pad = layout.StatsPanelPaddingH;
            float padV = layout.StatsPanelPaddingV;
            float colW = layout.StatsPanelWidth - pad * 2f;
            // For example, width 200, padding 10 and gap 20 give colW = 180 and totalW = 20 + 360
            // + 20 = 400.
            float totalW = pad * 2f + colW * 2f + layout.StatsPanelColumnGap;
            float rowH = layout.StatsPanelRowHeight + layout.StatsPanelRowSpacing;

            var theme = TalentUiTheme.Default;

            // Anchor top-LEFT to the panel's content area.
            var rt = (RectTransform)_root.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(layout.TreeContentInsetMin.x,
                                              layout.TreeContentInsetMax.y);

            // Sliced background tinted with the hover-tooltip background colour.
            var bgImg = _root.AddComponent<Image>();
            bgImg.sprite = UiSprites.Get("text_field");
            bgImg.type = Image.Type.Sliced;
            bgImg.color = theme.HoverTooltipBackground;

            // Section header "Player Stats" above the columns.
            _title = MakeText(_root.transform, "Stats_Title",
                new Vector2(pad, -padV), new Vector2(totalW - pad * 2f, layout.StatsPanelTitleHeight),
                layout.StatsPanelTitleFontSize, UiTheme.Colors.Orange);

            float contentTop = padV + layout.StatsPanelTitleHeight + layout.StatsPanelSepGap;

            // Separator under the section title.
            var sepGo = new GameObject("Stats_Sep", typeof(RectTransform), typeof(Image));
            sepGo.transform.SetParent(_root.transform, false);
            var sepRt = (RectTransform)sepGo.transform;
            sepRt.anchorMin = new Vector2(0f, 1f);
            sepRt.anchorMax = new Vector2(0f, 1f);
            sepRt.pivot = new Vector2(0f, 1f);
            sepRt.anchoredPosition = new Vector2(pad, -contentTop);
            sepRt.sizeDelta = new Vector2(totalW - pad * 2f, layout.StatsPanelSepHeight);
            var sepImg = sepGo.GetComponent<Image>();
            sepImg.color = theme.PanelSeparatorColor;
            _sepRt = sepRt;

            // Rows start a second SepGap below the separator, so the separator has the same gap
            // above and below it.
            float cursorY = contentTop + layout.StatsPanelSepHeight + layout.StatsPanelSepGap;

            // LEFT = LeftColumnGroups leading header groups, RIGHT = the rest. The panel
            // height follows the taller column.
            var groups = GroupsFromCatalog();

            float leftY = cursorY;
            for (int col = 0; col < 2; col++)
            {
                float x = pad + col * (colW + layout.StatsPanelColumnGap);
                float cy = cursorY;

                int groupStart = col == 0 ? 0 : LeftColumnGroups;
                int groupEnd = col == 0 ? LeftColumnGroups : groups.Count;
                for (int g = groupStart; g < groupEnd; g++)
                {
                    var (headerKey, rows) = groups[g];

                    // Group header.
                    var header = MakeText(_root.transform, $"Stats_Group{g}",
                        new Vector2(x, -cy),
                        new Vector2(colW, layout.StatsPanelHeaderHeight),
                        layout.StatsPanelHeaderFontSize,
                        UiTheme.Colors.Orange);
                    _headers.Add((header, headerKey));
                    _headerColumns.Add(col);
                    cy += layout.StatsPanelHeaderHeight;

                    // All rows are text-only. Each row is <name | value>.
                    foreach (string key in rows)
                    {
                        // An id can come back under more than one group. It gets a row only the
                        // first time, so each key is refreshed once. A header whose rows were all
                        // taken earlier still shows, with nothing under it.
                        if (_rowKeys.Contains(key)) continue;

                        // This is the name column width; the value sits right-aligned in the
                        // remaining StatsPanelValueWidth.
                        float valueW = colW - layout.StatsPanelValueWidth;

                        var nameTxt = MakeText(_root.transform, $"Stats_Label{_rows.Count}",
                            new Vector2(x, -cy),
                            new Vector2(valueW, layout.StatsPanelRowHeight),
                            layout.StatsPanelRowFontSize,
                            Color.white);

                        var valueTxt = MakeText(_root.transform, $"Stats_Value{_rows.Count}",
                            new Vector2(x + valueW, -cy),
                            new Vector2(layout.StatsPanelValueWidth,
                                        layout.StatsPanelRowHeight),
                            layout.StatsPanelRowFontSize, Color.white,
                            TextAnchor.MiddleRight);

                        _rows.Add((nameTxt, valueTxt));
                        _rowKeys.Add(key);
                        _rowColumns.Add(col);

                        cy += rowH;
                    }

                    cy += layout.StatsPanelGroupGap;
                }

                // The panel height follows the taller column. The trailing group gap and the last
                // row's spacing are dropped because nothing follows them. For example, a column
                // ending at cy = 310 with a group gap of 8 and row spacing of 2 gives 300. A
                // column with no groups never drops below the cursorY floor.
                leftY = Mathf.Max(leftY, cy - layout.StatsPanelGroupGap - layout.StatsPanelRowSpacing);
            }

            rt.sizeDelta = new Vector2(totalW, leftY + padV);

            _labelW = colW - layout.StatsPanelValueWidth;
            // This runs after the header list is filled so the new headers get their text.
            ApplyLocalization();

            // The panel is built hidden; SetVisible shows it.
            _root.SetActive(false);
        }

        // ------------------------------------------------------------------
        //  Catalog -> grouped table
        // ------------------------------------------------------------------

        /// <summary>
        /// Builds the table's stat-id ordering from the shared catalog rows: stat ids are
        /// taken in catalog order (Minor Effects first, then Mid Effects), bucketed under
        /// <see cref="GroupHeaders"/> by <see cref="StatDef.Group"/>. Each entry carries the
        /// group's header key and its row ids.
        /// </summary>
        private static List<(string HeaderKey, string[] Rows)> GroupsFromCatalog()
        {
            var orderedIds = new List<string>();
            // Minor ids come before Mid ids and each id is kept once, so a key shared by both
            // keeps its Minor position.
            foreach (MinorType mt in MinorEffects.All)
                if (!orderedIds.Contains(mt.CacheKey)) orderedIds.Add(mt.CacheKey);
            foreach (MidType mt in MidTypes.All)
                if (!orderedIds.Contains(mt.CacheKey)) orderedIds.Add(mt.CacheKey);

            var result = new List<(string, string[])>(GroupHeaders.Length);
            foreach (var (group, headerKey) in GroupHeaders)
            {
                var ids = new List<string>();
                foreach (StatDef def in StatCatalog.Stats)
                {
                    if (def.Group != group) continue;
                    // Include every id whose first catalog row targets this stat.
                    foreach (string id in orderedIds)
                    {
                        var rows = StatCatalog.RowsFor(id);
                        // Only the first catalog row of an id decides its group. Ids with no rows,
                        // or whose first row targets a stat outside these five groups, never get a
                        // row. Within a group, rows follow StatCatalog.Stats order, then id order.
                        if (rows.Count > 0 && rows[0].StatId == def.Id)
                            ids.Add(id);
                    }
                }
                result.Add((headerKey, ids.ToArray()));
            }
            return result;
        }

        public void SetVisible(bool visible) => _root?.SetActive(visible);

        /// <summary>
        /// Update Current and Planned columns. No-op if Build hasn't run yet.
        /// </summary>
        public void Refresh(Core.TalentRuntime rt)
        {
            // Before Build there are no rows, so an unbuilt panel is skipped. A null runtime or
            // null state is ignored too.
            if (_rows.Count == 0 || rt?.State == null) return;

            // Rebuild the full stat snapshot through the shared rebuild service.
            // "Planned" uses the effective ranks with pending ops applied;
            // "Current" uses the committed ranks.
            _allTalentIds.Clear();
            // Talent ids are read from the registry again on every refresh.
            foreach (Core.TalentDefinition d in Core.TalentRegistry.All)
                _allTalentIds.Add(d.Id);
            var current = Core.TalentRebuildService.BuildCache(
                _allTalentIds,
                id => { rt.State.Ranks.TryGetValue(id, out int r); return r; });
            var planned = Core.TalentRebuildService.BuildCache(
                _allTalentIds,
                rt.GetEffectiveRank);

            Color zeroColor = TalentUiTheme.Default.StatsZeroTextColor;

            for (int i = 0; i < _rowKeys.Count; i++)
            {
                string key = _rowKeys[i];
                float c = current.GetFloat(key, 0f);
                float p = planned.GetFloat(key, 0f);

                // When both the current and the planned value are zero, dim the row
                // instead of reading "0 → 0".
                bool zeroBoth = c == 0f && p == 0f;

                var (name, value) = _rows[i];
                name.text = TalentStatLabels.Label(key);
                name.color = zeroBoth ? zeroColor : Color.white;

                value.text = zeroBoth
                    ? "–"
                    : TalentStatLabels.Value(key, p);
                // The row is marked as changing when the planned and committed values differ
                // beyond float tolerance. The number shown is always the planned value.
                BlinkingTextEffect.SetPlanned(value, !Mathf.Approximately(p, c),
                    zeroBoth ? zeroColor : Color.white);
            }

            // Re-fit the label column to the labels now shown.
            FitLabelColumn();
        }

        /// <summary>
        /// Widens the label column to fit the widest label (rounded up, plus the label gap),
        /// never narrower than the build-time width, and moves values, headers, title and
        /// separator to match. Returns early when the width is unchanged.
        /// </summary>
        private void FitLabelColumn()
        {
            float widest = 0f;
            foreach (var (name, _) in _rows)
                widest = Mathf.Max(widest, name.preferredWidth);

            float pad = _layout.StatsPanelPaddingH;
            float valueW = _layout.StatsPanelValueWidth;
            // The label column is never narrower than its build-time width. For example, a widest
            // label of 123.4 with a label gap of 6 needs 130; if the base width is 150, 150 is
            // kept.
            float needed = Mathf.Max(_layout.StatsPanelWidth - pad * 2f - valueW,
                                     Mathf.Ceil(widest) + _layout.StatsPanelLabelGap);
            // The first Refresh does nothing here when the labels fit, since Build set _labelW to
            // the base width.
            if (Mathf.Approximately(needed, _labelW)) return;
            _labelW = needed;

            float colW = _labelW + valueW;
            float totalW = pad * 2f + colW * 2f + _layout.StatsPanelColumnGap;
            // Only X and width change. Each element keeps the y slot from Build, and the panel
            // height is left as it is.
            for (int i = 0; i < _rows.Count; i++)
            {
                float x = ColumnX(_rowColumns[i], colW);
                SetX(_rows[i].Name.rectTransform, x, _labelW);
                SetX(_rows[i].Value.rectTransform, x + _labelW, valueW);
            }
            for (int i = 0; i < _headers.Count; i++)
                SetX(_headers[i].Text.rectTransform, ColumnX(_headerColumns[i], colW), colW);
            SetX(_title.rectTransform, pad, totalW - pad * 2f);
            SetX(_sepRt, pad, totalW - pad * 2f);

            var rt = (RectTransform)_root.transform;
            rt.sizeDelta = new Vector2(totalW, rt.sizeDelta.y);
        }

        /// <summary>
        /// This must stay the same column offset that Build uses, or moved rows drift away from
        /// their headers.
        /// </summary>
        private float ColumnX(int column, float columnW)
            => _layout.StatsPanelPaddingH + column * (columnW + _layout.StatsPanelColumnGap);

        /// <summary>Sets only the anchored X and width (the top-left pivot fixes the y slot).</summary>
        private static void SetX(RectTransform rt, float x, float width)
        {
            // This is valid only because MakeText anchors and pivots every element at the
            // top-left.
            rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
        }

        /// <summary>
        /// Refresh the title and the group headers.
        /// </summary>
        public void ApplyLocalization()
        {
            if (_title != null) _title.text = Integration.TalentLocalization.T("tt_ui_stats");
            foreach (var (text, key) in _headers)
            {
                text.text = Integration.TalentLocalization.T(key);
            }
        }

        private static Text MakeText(Transform parent, string name, Vector2 pos, Vector2 size,
                                     int fontSize, Color color,
                                     TextAnchor align = TextAnchor.MiddleLeft)
        {
            var topLeft = new Vector2(0f, 1f);
            var style = UiTextStyle.Body.WithSize(fontSize).WithColor(color).WithAlignment(align);
            Text txt = UiText.Create(
                parent, "",
                UiPlacement.At(topLeft, size, pos, topLeft),
                style,
                false);
            txt.gameObject.name = name;
            // Text takes no pointer events, leaving clicks to whatever lies below it.
            txt.raycastTarget = false;
            return txt;
        }
    }
}
