using System;
using System.Collections.Generic;
using M2Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // The builds panel's list: one row per saved build, its name on the left and what it costs on
    // the right. Rows are made as needed and reused; the surplus is hidden.
    internal sealed class BuildsListRows
    {
        /// <summary>A row was clicked: its index and the pointer's screen position.</summary>
        public Action<int, Vector2> BuildClicked;

        private readonly TalentUiLayout _layout;
        private readonly RectTransform _content;
        private readonly List<Row> _rows = new List<Row>();
        private int _count;

        private sealed class Row
        {
            public RectTransform Rt;
            public LayoutElement Element;
            public Image Background;
            public Text Name;
            public Text Cost;
        }

        public BuildsListRows(TalentUiLayout layout, RectTransform content)
        {
            _layout = layout;
            _content = content;
        }

        public void SetBuildCount(int count)
        {
            while (_rows.Count < count) _rows.Add(MakeRow(_rows.Count));
            _count = Mathf.Max(0, count);
            for (int i = 0; i < _rows.Count; i++)
            {
                GameObject go = _rows[i].Rt.gameObject;
                if (go.activeSelf != i < _count) go.SetActive(i < _count);
            }
        }

        public void FillBuild(int index, string name, string cost)
        {
            if (!Shown(index)) return;
            _rows[index].Name.text = name;
            _rows[index].Cost.text = cost;
        }

        /// <summary>-1 highlights none.</summary>
        public void Highlight(int index)
        {
            TalentUiTheme theme = TalentUiTheme.Default;
            for (int i = 0; i < _rows.Count; i++)
                _rows[i].Background.color = i == index ? theme.SuggestionSelected : theme.SuggestionNormal;
        }

        public RectTransform BuildRow(int index) => Shown(index) ? _rows[index].Rt : null;

        /// <summary>The texts a rename field over the row covers.</summary>
        public Graphic[] BuildTexts(int index) => Shown(index) ? new Graphic[] { _rows[index].Name, _rows[index].Cost } : null;

        /// <summary>The widest shown row at its texts' preferred widths.</summary>
        public float NeededWidth()
        {
            float widest = 0f;
            for (int i = 0; i < _count; i++)
                widest = Mathf.Max(widest, 2f * _layout.BuildsPanelRowPaddingX + _rows[i].Name.preferredWidth
                    + _layout.BuildsPanelRowInfoGap + _rows[i].Cost.preferredWidth);
            return widest;
        }

        /// <summary>
        /// Rows take the given width. The costs line up in one right-hand column as wide as the
        /// widest; a name longer than what is left is cut.
        /// </summary>
        public void Fit(float width)
        {
            float pad = _layout.BuildsPanelRowPaddingX;
            float costWidth = 0f;
            for (int i = 0; i < _count; i++) costWidth = Mathf.Max(costWidth, _rows[i].Cost.preferredWidth);
            foreach (Row row in _rows)
            {
                row.Rt.sizeDelta = new Vector2(width, _layout.StatsPanelRowHeight);
                row.Element.preferredWidth = width;
                Place(row.Name.rectTransform, 0f, 1f, pad, -(pad + _layout.BuildsPanelRowInfoGap + costWidth));
                Place(row.Cost.rectTransform, 1f, 1f, -(pad + costWidth), -pad);
            }
        }

        private bool Shown(int index) => index >= 0 && index < _count;

        // Full height, from the anchor x's offset left to the anchor x's offset right.
        private static void Place(RectTransform rt, float anchorLeft, float anchorRight, float left, float right)
        {
            rt.anchorMin = new Vector2(anchorLeft, 0f);
            rt.anchorMax = new Vector2(anchorRight, 1f);
            rt.offsetMin = new Vector2(left, 0f);
            rt.offsetMax = new Vector2(right, 0f);
        }

        private Row MakeRow(int index)
        {
            GameObject go = new GameObject($"Builds_Row{index}", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            go.transform.SetParent(_content, false);
            var row = new Row
            {
                Rt = (RectTransform)go.transform,
                Element = go.GetComponent<LayoutElement>(),
                Background = go.GetComponent<Image>(),
                Name = MakeText(go.transform, "Name", TextAnchor.MiddleLeft),
                Cost = MakeText(go.transform, "Cost", TextAnchor.MiddleRight)
            };
            row.Element.minHeight = row.Element.preferredHeight = _layout.StatsPanelRowHeight;
            row.Background.color = TalentUiTheme.Default.SuggestionNormal;
            // The background takes the pointer, so a click anywhere on the row counts.
            row.Background.raycastTarget = true;
            go.AddComponent<RowClicks>().Click = point => BuildClicked?.Invoke(index, point);
            return row;
        }

        private Text MakeText(Transform parent, string name, TextAnchor alignment)
        {
            Text text = UiText.Create(parent, "", UiPlacement.Stretch(0f, 0f, 0f, 0f),
                UiTextStyle.Body.WithSize(_layout.StatsPanelRowFontSize).WithColor(Color.white).WithAlignment(alignment), false);
            text.gameObject.name = name;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            return text;
        }
    }
}
