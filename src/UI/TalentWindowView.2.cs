/*
 * Builds the talent window's UI in code and keeps references to its parts for the rest of the UI.
 * The static Build creates an instance and runs BuildInternal. BuildInternal sizes a wood panel
 * under Jotunn's front GUI canvas and then hands that panel to the header, search, tree-area and
 * footer builders, copying each builder's Result into the matching property. ApplyLocalization can
 * then be called again after a language change; it rewrites the title, search placeholder and
 * button captions and widens each button to fit its new caption.
 */
using Integration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Bindings container built in code: references to the talent window's components.
    /// </summary>
    internal sealed class TalentWindowView
    {
        /// <summary>
        /// The properties are assigned only in BuildInternal; the private setters keep other code
        /// from swapping a reference after the window is built.
        /// </summary>
        public GameObject Root { get; private set; }
        public GameObject Panel { get; private set; }
        public RectTransform PanelRect { get; private set; }
        public Text TitleText { get; private set; }
        public Text PointsText { get; private set; }
        public Button CloseButton { get; private set; }

        public ScrollRect ScrollRect { get; private set; }
        public RectTransform ViewportRt { get; private set; }
        public RectTransform ContentRt { get; private set; }
        public RectTransform WorldRt { get; private set; }
        public RectTransform PathsRootRt { get; private set; }
        public RectTransform NodesRootRt { get; private set; }
        public InputField SearchInput { get; private set; }
        public RectTransform SearchInputRt { get; private set; }
        public GameObject SearchDropdown { get; private set; }
        public RectTransform SearchDropdownRt { get; private set; }
        public MouseWheelZoomToCursor Zoom { get; private set; }
        public PanelClickCatcher PanelClickCatcher { get; private set; }

        public Button StatsButton { get; private set; }
        public Text StatsBtnLabel { get; private set; }
        public Button ApplyButton { get; private set; }
        public Text ApplyBtnLabel { get; private set; }
        public Button ResetButton { get; private set; }
        public Text ResetBtnLabel { get; private set; }

        public static TalentWindowView Build()
        {
            TalentWindowView v = new TalentWindowView();
            v.BuildInternal();
            return v;
        }

        /// <summary>(Re)fills the visible texts from the translation system — safe to call any time.</summary>
        public void ApplyLocalization()
        {
            if (TitleText != null) TitleText.text = JotunnLocalization.T("tt_ui_talents_title");
            // The placeholder is typed as a Graphic, so its text is only set when it really is a
            // legacy Text component.
            if (SearchInput != null && SearchInput.placeholder is Text ph)
                ph.text = JotunnLocalization.T("tt_ui_search_placeholder");
            if (StatsBtnLabel != null)
            {
                StatsBtnLabel.text = JotunnLocalization.T("tt_ui_stats");
                // If StatsButton is null, the null-conditional passes null, and AdjustButtonWidth
                // returns without doing anything.
                AdjustButtonWidth(StatsButton?.gameObject, TalentUiLayout.Default.StatsButtonSize.x, 20f);
            }
            if (ApplyBtnLabel != null)
            {
                ApplyBtnLabel.text = JotunnLocalization.T("tt_ui_apply");
                AdjustButtonWidth(ApplyButton?.gameObject, TalentUiLayout.Default.ApplyButtonSize.x, 20f);
            }
            if (ResetBtnLabel != null)
            {
                ResetBtnLabel.text = JotunnLocalization.T("tt_ui_reset_draft");
                AdjustButtonWidth(ResetButton?.gameObject, TalentUiLayout.Default.ResetButtonSize.x, 20f);
            }
        }

        private static void AdjustButtonWidth(GameObject button, float minWidth, float padding = 20f)
        {
            if (button == null) return;
            // Flushes pending canvas and layout updates so the label is measured against the
            // caption just assigned rather than the previous one.
            Canvas.ForceUpdateCanvases();
            Text label = button.GetComponentInChildren<Text>();
            if (label == null) return;
            // The width grows with the text but never drops below the layout size: with minWidth
            // 120 and padding 20, a 130-wide label gives 150, while an 80-wide label gives 100 and
            // stays at 120.
            float width = Mathf.Max(minWidth, label.preferredWidth + padding);
            RectTransform rt = button.transform as RectTransform;
            // SetSizeWithCurrentAnchors changes the width while keeping the anchors; if the
            // transform is not a RectTransform, rt is null and nothing is resized.
            rt?.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        private void BuildInternal()
        {
            TalentUiTheme theme = TalentUiTheme.Default;
            TalentUiLayout layout = TalentUiLayout.Default;

            // Window size: a fraction of the 1920x1080 reference screen, clamped to a minimum size.
            float scale = Mathf.Clamp01(layout.WindowScreenFillRatio);
            Vector2 panelSize = new Vector2(1920f * scale, 1080f * scale);
            panelSize.x = Mathf.Max(panelSize.x, 800f);
            panelSize.y = Mathf.Max(panelSize.y, 500f);

            // The root sits on Jotunn's front custom GUI canvas, and the panel is centred under it
            // at the computed size.
            Root = UiFactory.CreateRoot("TalentWheel_Root", GUIManager.CustomGUIFront.transform, false);
            Panel = UiFactory.CreateWoodPanelCenter(Root.transform, "TalentWheel_Panel", Vector2.zero, panelSize, false);
            PanelRect = Panel.GetComponent<RectTransform>();
            PanelClickCatcher = Panel.AddComponent<PanelClickCatcher>();

            // Each builder parents its part to the panel and returns a Result; only the references
            // this view exposes are copied out of it.
            TalentWindowHeaderBuilder.Result header = TalentWindowHeaderBuilder.Build(Panel.transform, layout);
            TitleText = header.TitleText;
            PointsText = header.PointsText;
            CloseButton = header.CloseButton;
            StatsButton = header.StatsButton;
            StatsBtnLabel = header.StatsBtnLabel;

            TalentWindowSearchBuilder.Result search = TalentWindowSearchBuilder.Build(Panel.transform, layout, theme);
            SearchInput = search.SearchInput;
            SearchInputRt = search.SearchInputRt;
            SearchDropdown = search.SearchDropdown;
            SearchDropdownRt = search.SearchDropdownRt;

            TalentWindowTreeAreaBuilder.Result treeArea = TalentWindowTreeAreaBuilder.Build(Panel.transform, layout, theme);
            ScrollRect = treeArea.ScrollRect;
            ViewportRt = treeArea.ViewportRt;
            ContentRt = treeArea.ContentRt;
            WorldRt = treeArea.WorldRt;
            PathsRootRt = treeArea.PathsRootRt;
            NodesRootRt = treeArea.NodesRootRt;
            Zoom = treeArea.Zoom;

            // The footer's Apply and Reset labels are left for ApplyLocalization to fill, like the
            // other captions.
            TalentWindowFooterBuilder.Result footer = TalentWindowFooterBuilder.Build(Panel.transform, layout);
            ApplyButton = footer.ApplyButton;
            ApplyBtnLabel = footer.ApplyBtnLabel;
            ResetButton = footer.ResetButton;
            ResetBtnLabel = footer.ResetBtnLabel;
        }
    }
}
