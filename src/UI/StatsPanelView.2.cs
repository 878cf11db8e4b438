/*
 * Builds and updates a fixed box that lists each minor stat with the value it would have after the
 * pending talent changes. Build lays out a title, a separator line and one label/value text pair
 * per entry of MinorEffects.All, keeps the pairs in _rows in that same order, and leaves the box
 * hidden. Refresh depends on Build having run. It builds two caches over every registered talent,
 * one from the committed ranks and one from the effective ranks. It then shows the effective value
 * and flags it as planned when the two differ. ApplyLocalization only rewrites the title.
 */
using System.Collections.Generic;
using Core;
using Integration;
using Jotunn.Managers;
using Talents.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Fija en la esquina sup-izq del área del árbol; rotula stat + valor actual
    // (efectivo). El valor parpadea si difiere del cache confirmado (preview).
    internal sealed class StatsPanelView
    {
        private GameObject          _root;
        /// <summary>
        /// Label/value pairs in the same order as MinorEffects.All; Refresh indexes them by that
        /// order and does nothing while the list is empty.
        /// </summary>
        private readonly List<(Text, Text)> _rows = new List<(Text, Text)>(6);
        private Text                _title;
        /// <summary>
        /// Reused by every Refresh and cleared before each fill, so ids never accumulate across
        /// calls.
        /// </summary>
        private readonly List<string> _allTalentIds = new List<string>();   // scratch for inverse build

        public GameObject Root => _root;
        /// <summary>
        /// False both before Build has run and while the box is hidden.
        /// </summary>
        public bool       IsVisible => _root != null && _root.activeSelf;

        public void Build(RectTransform panelRect, TalentUiLayout layout)
        {
            _root = new GameObject("StatsPanelView", typeof(RectTransform));
            _root.transform.SetParent(panelRect, false);

            float width   = layout.StatsPanelWidth;
            float pad     = layout.StatsPanelPaddingH;
            float padV    = layout.StatsPanelPaddingV;
            float titleH  = layout.StatsPanelTitleHeight;
            float sepH    = layout.StatsPanelSepHeight;
            float sepGap  = layout.StatsPanelSepGap;
            float rowH    = layout.StatsPanelRowHeight;
            float rowGap  = layout.StatsPanelRowSpacing;
            float valueW  = layout.StatsPanelValueWidth;

            // Padding top and bottom, title, separator with a gap on each side, then the rows;
            // rowGap is subtracted once because the last row has no gap after it. Example: padV 8,
            // titleH 20, sepGap 4, sepH 1, three rows of 18 with gap 2 gives 8+20+4+1+4+60-2+8 =
            // 103.
            float height  = padV + titleH + sepGap + sepH + sepGap
                            + MinorEffects.All.Length * (rowH + rowGap) - rowGap + padV;

            // Fijo, desplazado por el padding del área del árbol y del viewport.
            // Cuelga de panelRect, nunca del ScrollRect.
            float x = layout.TreeAreaPaddingMin.x + layout.ViewportPaddingMin.x;
            float y = layout.TreeAreaPaddingMax.y + layout.ViewportPaddingMax.y;

            RectTransform r = (RectTransform)_root.transform;
            // Anchors and pivot at the top-left corner, so the anchored position and sizeDelta
            // place the box's top-left corner at (x, y) from the panel's top-left.
            r.anchorMin = new Vector2(0f, 1f);
            r.anchorMax = new Vector2(0f, 1f);
            r.pivot     = new Vector2(0f, 1f);
            r.anchoredPosition = new Vector2(x, y);
            r.sizeDelta = new Vector2(width, height);

            Image bg = _root.AddComponent<Image>();
            bg.sprite = GUIManager.Instance.GetSprite("text_field");
            bg.type   = Image.Type.Sliced;
            bg.color  = TalentUiTheme.Default.HoverTooltipBackground;
            // raycastTarget default = true.

            _title = MakeText(_root.transform, "Stats_Title",
                              new Vector2(pad, -padV), new Vector2(width - pad * 2, titleH),
                              layout.StatsPanelTitleFontSize,
                              GUIManager.Instance.ValheimOrange, TextAnchor.MiddleLeft);

            // Distances inside the box are kept as positive amounts measured downward from its top
            // and are negated when used as positions, because y runs upward.
            float cursorY = padV + titleH + sepGap;

            GameObject sepGo = new GameObject("Stats_Sep",
                typeof(RectTransform), typeof(Image));
            sepGo.transform.SetParent(_root.transform, false);
            RectTransform sepRt = (RectTransform)sepGo.transform;
            sepRt.anchorMin = new Vector2(0f, 1f);
            sepRt.anchorMax = new Vector2(0f, 1f);
            sepRt.pivot     = new Vector2(0f, 1f);
            sepRt.anchoredPosition = new Vector2(pad, -cursorY);
            sepRt.sizeDelta = new Vector2(width - pad * 2, sepH);
            sepGo.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);

            float rowStartY = cursorY + sepH + sepGap;
            for (int i = 0; i < MinorEffects.All.Length; i++)
            {
                // With rowStartY 37, rowH 18 and rowGap 2, row index 2 sits at -(37 + 2*20) = -77.
                float yOff = -(rowStartY + i * (rowH + rowGap));
                // The label takes the inner width left after the value column, and the value
                // starts exactly where the label ends, so the two together span width minus both
                // paddings.
                float labelW = width - pad * 2 - valueW;
                Text label = MakeText(_root.transform, $"Stats_Label{i}",
                                      new Vector2(pad, yOff),
                                      new Vector2(labelW, rowH),
                                      layout.StatsPanelRowFontSize,
                                      Color.white, TextAnchor.MiddleLeft);
                Text value = MakeText(_root.transform, $"Stats_Value{i}",
                                      new Vector2(pad + labelW, yOff),
                                      new Vector2(valueW, rowH),
                                      layout.StatsPanelRowFontSize,
                                      Color.white, TextAnchor.MiddleRight);
                _rows.Add((label, value));
            }

            // Starts hidden; only SetVisible shows it.
            _root.SetActive(false);
        }

        /// <summary>
        /// Does nothing when called before Build.
        /// </summary>
        public void SetVisible(bool visible) => _root?.SetActive(visible);

        public void Refresh(TalentRuntime rt)
        {
            if (_rows.Count == 0 || rt?.State == null) return;

            // Confirmed view: cache built from State.Ranks as it stands now.
            _allTalentIds.Clear();
            foreach (TalentDefinition def in TalentRegistry.All)
                _allTalentIds.Add(def.Id);
            // A talent missing from Ranks counts as rank 0, because TryGetValue leaves r at its
            // default when the key is absent.
            TalentCache confirmed = TalentRebuildService.BuildCache(
                _allTalentIds,
                id => { rt.State.Ranks.TryGetValue(id, out int r); return r; });

            // Effective view: cache built from the UI's pending changes.
            TalentCache effective = TalentRebuildService.BuildCache(
                _allTalentIds, rt.GetEffectiveRank);

            for (int i = 0; i < MinorEffects.All.Length; i++)
            {
                MinorType t = MinorEffects.All[i];
                float confirmedV = confirmed.GetFloat(t.CacheKey, 0f);
                float effectiveV = effective.GetFloat(t.CacheKey, 0f);

                // The label is set again on every refresh, so a changed language is picked up
                // here.
                _rows[i].Item1.text = TalentStatLabels.GetLabel(t.CacheKey);
                _rows[i].Item2.text = TalentStatLabels.FormatValue(t.CacheKey, effectiveV);
                // Approximately keeps tiny float differences between the two cache builds from
                // marking an unchanged stat as planned.
                BlinkingTextEffect.SetPlanned(_rows[i].Item2, !Mathf.Approximately(effectiveV, confirmedV));
            }
        }

        // Reads Jotunn translations at call time, so it must be re-run on
        // SetActive(true) — otherwise a title created before the language was
        // applied keeps the English fallback forever.
        public void ApplyLocalization()
        {
            if (_title != null) _title.text = JotunnLocalization.T("tt_ui_stats");
        }

        private static Text MakeText(Transform parent, string name,
                                     Vector2 pos, Vector2 size,
                                     int fontSize, Color color,
                                     TextAnchor align = TextAnchor.MiddleLeft)
        {
            GameObject go = GUIManager.Instance.CreateText(
                "",
                parent,
                new Vector2(0f, 1f),   // anchorMin
                new Vector2(0f, 1f),   // anchorMax
                pos,
                GUIManager.Instance.AveriaSerifBold,
                fontSize,
                color,
                true,
                Color.black,
                size.x, size.y,
                false);
            go.name = name;
            RectTransform rt = go.GetComponent<RectTransform>();
            // Pivot set to top-left to match the anchors, so pos is the offset of the text's
            // top-left corner, the same convention Build uses.
            rt.pivot = new Vector2(0f, 1f);
            Text t = go.GetComponent<Text>();
            t.alignment = align;
            // Text does not take raycasts, so pointer events fall through to the background Image.
            t.raycastTarget = false;
            return t;
        }
    }
}
