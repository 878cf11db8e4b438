using UnityEngine;
using UnityEngine.UI;

namespace UI;

// The window's scene objects — an orchestrator over focused builders. Build() delegates to
// TalentWindowTreeAreaBuilder / TalentWindowHeaderBuilder / TalentWindowSearchBuilder /
// TalentWindowFooterBuilder for the four regions and exposes the pieces behind read-only
// properties.
internal sealed class TalentWindowView
{
    /// <summary>
    /// Each property is set once in BuildInternal, and Build is the only way to create a view.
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

    // Search: the input and its dropdown list.
    public InputField SearchInput { get; private set; }
    public RectTransform SearchInputRt { get; private set; }
    public GameObject SearchDropdown { get; private set; }
    public RectTransform SearchDropdownRt { get; private set; }

    // Interaction components of the tree area and panel: wheel zoom, viewport clip, pointer, click catcher.
    public MouseWheelZoomToCursor Zoom { get; private set; }
    public TreeViewportClip TreeClip { get; private set; }
    public TreePointer TreePointer { get; private set; }
    public PanelClickCatcher PanelClickCatcher { get; private set; }

    public Button StatsButton { get; private set; }
    public Text StatsBtnLabel { get; private set; }
    public Button BuildsButton { get; private set; }
    public Text BuildsBtnLabel { get; private set; }

    public Button ApplyButton { get; private set; }
    public Text ApplyBtnLabel { get; private set; }
    public Button ResetButton { get; private set; }
    public Text ResetBtnLabel { get; private set; }

    // ---- factory ----
    public static TalentWindowView Build()
    {
        TalentWindowView v = new TalentWindowView();
        v.BuildInternal();
        return v;
    }

    // Reapplies every localized string after a language switch — labels only, so the built panel stays open.
    public void ApplyLocalization()
    {
        // Each block checks its own label and button, so a view with some pieces missing does not
        // throw here.
        if (TitleText != null)
        {
            TitleText.text = Integration.TalentLocalization.T("tt_ui_talents_title");
        }

        if (SearchInput != null && SearchInput.placeholder is Text placeholder)
        {
            placeholder.text = Integration.TalentLocalization.T("tt_ui_search_placeholder");
        }

        if (StatsBtnLabel != null)
        {
            StatsBtnLabel.text = Integration.TalentLocalization.T("tt_ui_stats");
            // The width is measured after the new caption is set, because the label's preferred
            // width depends on it.
            AdjustButtonWidth(StatsButton?.gameObject, TalentUiLayout.Default.StatsButtonSize.x);
        }

        if (BuildsBtnLabel != null)
        {
            BuildsBtnLabel.text = Integration.TalentLocalization.T("tt_ui_builds");
            AdjustButtonWidth(BuildsButton?.gameObject, TalentUiLayout.Default.BuildsButtonSize.x);

            // The stats button's width differs per language, so the builds button restacks next to it.
            PlaceRightOf(StatsButton, BuildsButton, TalentUiLayout.Default.HeaderButtonGap);
        }

        if (ApplyBtnLabel != null)
        {
            ApplyBtnLabel.text = Integration.TalentLocalization.T("tt_ui_apply");
            AdjustButtonWidth(ApplyButton?.gameObject, TalentUiLayout.Default.ApplyButtonSize.x);
        }

        if (ResetBtnLabel != null)
        {
            ResetBtnLabel.text = Integration.TalentLocalization.T("tt_ui_reset_draft");
            AdjustButtonWidth(ResetButton?.gameObject, TalentUiLayout.Default.ResetButtonSize.x);
        }
    }

    // Widens a button built at a base width when its translated caption outgrows it; never narrower
    // than the base width. The button keeps its own position.
    internal static void AdjustButtonWidth(GameObject button, float minWidth)
    {
        if (button == null)
        {
            return;
        }

        // The canvas is forced to update so preferredWidth reflects text assigned earlier in this
        // same frame.
        Canvas.ForceUpdateCanvases();
        Text label = button.GetComponentInChildren<Text>();
        if (label == null)
        {
            return;
        }

        // Example: with a base of 120 and padding of 20, a 130-wide caption gives 150, while a
        // 90-wide caption stays at 120.
        float width = Mathf.Max(minWidth, label.preferredWidth + TalentUiLayout.Default.ButtonCaptionPadding);
        if (button.transform is RectTransform rect)
        {
            // Resizing keeps the anchors and the pivot point, so the edges move around the pivot.
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }

    // Pins button's left edge to left's right edge + gap — restacks the header row after a widen.
    private static void PlaceRightOf(Button left, Button button, float gap)
    {
        if (left == null || button == null)
        {
            return;
        }

        RectTransform leftRt = (RectTransform)left.transform;
        RectTransform rt = (RectTransform)button.transform;
        // The sum equals the left button's right edge only when both buttons share a parent and
        // anchors and have their x pivot at 0.
        rt.anchoredPosition = new Vector2(leftRt.anchoredPosition.x + leftRt.rect.width + gap, rt.anchoredPosition.y);
    }

    private void BuildInternal()
    {
        //   ---- root ----
        TalentUiTheme theme = TalentUiTheme.Default;
        TalentUiLayout layout = TalentUiLayout.Default;

        // The panel is a share of a 1920×1080 reference size. A ratio of 0.8 gives 1536×864. Below
        // about 0.417 the 800 width floor applies, and below about 0.463 the 500 height floor
        // applies; for example, 0.4 gives 768×432, which becomes 800×500.
        float fillRatio = Mathf.Clamp01(layout.WindowScreenFillRatio);
        Vector2 panelSize = new Vector2(1920f * fillRatio, 1080f * fillRatio);
        panelSize.x = Mathf.Max(panelSize.x, 800f);
        panelSize.y = Mathf.Max(panelSize.y, 500f);
        Root = UiFactory.CreateRoot("TalentWheel_Root", M2Core.UI.UiRoot.Front, false);
        Panel = UiFactory.CreateWoodPanelCenter(Root.transform, "TalentWheel_Panel", Vector2.zero, panelSize, false);
        PanelRect = Panel.GetComponent<RectTransform>();
        // Catches clicks on the panel's backdrop so they don't fall through to the world behind
        // the window.
        PanelClickCatcher = Panel.AddComponent<PanelClickCatcher>();

        //   ---- tree area (owned by its builder) ----
        TalentWindowTreeAreaBuilder.Result tree = TalentWindowTreeAreaBuilder.Build(Panel.transform, layout, theme);
        ScrollRect = tree.ScrollRect;
        ViewportRt = tree.ViewportRt;
        ContentRt = tree.ContentRt;
        WorldRt = tree.WorldRt;
        PathsRootRt = tree.PathsRootRt;
        NodesRootRt = tree.NodesRootRt;
        Zoom = tree.Zoom;
        TreeClip = tree.Clip;
        TreePointer = tree.Pointer;

        //   ---- header row (owned by its builder) ----
        TalentWindowHeaderBuilder.Result header = TalentWindowHeaderBuilder.Build(Panel.transform, layout);
        TitleText = header.TitleText;
        PointsText = header.PointsText;
        CloseButton = header.CloseButton;
        StatsButton = header.StatsButton;
        StatsBtnLabel = header.StatsBtnLabel;
        BuildsButton = header.BuildsButton;
        BuildsBtnLabel = header.BuildsBtnLabel;

        //   ---- search bar (owned by its builder) ----
        TalentWindowSearchBuilder.Result search = TalentWindowSearchBuilder.Build(Panel.transform, layout, theme);
        SearchInput = search.SearchInput;
        SearchInputRt = search.SearchInputRt;
        SearchDropdown = search.SearchDropdown;
        SearchDropdownRt = search.SearchDropdownRt;

        //   ---- footer actions (owned by its builder) ----
        TalentWindowFooterBuilder.Result footer = TalentWindowFooterBuilder.Build(Panel.transform, layout);
        ApplyButton = footer.ApplyButton;
        ApplyBtnLabel = footer.ApplyBtnLabel;
        ResetButton = footer.ResetButton;
        ResetBtnLabel = footer.ResetBtnLabel;
    }
}
