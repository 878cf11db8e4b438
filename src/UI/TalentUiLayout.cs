using UnityEngine;

namespace UI;

/// <summary>
/// The plain layout and sizing values for the talent tree, collected in one
/// place. Every one is the shipped default, so a value is edited here rather
/// than hunted through the builder.
/// </summary>
internal sealed class TalentUiLayout
{
    /// <summary>A single shared instance holding the shipped defaults.</summary>
    public static TalentUiLayout Default { get; } = new();

    // -- Panel chrome ---------------------------------------------------
    /// <summary>Share of the screen the window occupies, per axis.</summary>
    public float WindowScreenFillRatio = 0.85f;
    public Vector2 TitleOffset = new(0f, -30f);
    public Vector2 TitleSize = new(500f, 40f);
    public int     TitleFontSize = 28;
    public Vector2 CloseButtonOffset = new(-20f, -20f);
    public Vector2 CloseButtonSize = new(40f, 40f);
    public Vector2 PointsTokenOffset = new(30f, -30f);
    public float   PointsTokenSize = 32f;
    public int     PointsTokenFontSize = 16;
    /// <summary>
    /// The stats and builds buttons sit 80 pixels apart. That is the 70-pixel StatsButtonSize width
    /// plus the 10-pixel HeaderButtonGap, so resizing one means moving the other.
    /// </summary>
    public Vector2 StatsButtonOffset = new(380f, -30f);
    public Vector2 StatsButtonSize = new(70f, 28f);
    public Vector2 BuildsButtonOffset = new(460f, -30f);
    public Vector2 BuildsButtonSize = new(70f, 28f);
    public float   HeaderButtonGap = 10f;
    /// <summary>Padding added to a header button's caption for its width.</summary>
    public float   ButtonCaptionPadding = 20f;
    /// <summary>Thickness of the header buttons' cursor frame.</summary>
    public float   ButtonCursorFrameWidth = 2f;
    /// <summary>
    /// Apply and Reset mirror each other about the centre. Their centres are 65 + 65 = 130 apart,
    /// and less the 110 width that leaves a 20-pixel gap between the buttons.
    /// </summary>
    public Vector2 ApplyButtonOffset = new(-65f, 30f);
    public Vector2 ApplyButtonSize = new(110f, 32f);
    public Vector2 ResetButtonOffset = new(65f, 30f);
    public Vector2 ResetButtonSize = new(110f, 32f);

    /// <summary>The Apply/Reset confirm-dialog panel.</summary>
    public Vector2 ConfirmDialogSize = new(420f, 170f);
    public Vector2 ConfirmDialogTextOffset = new(0f, -40f);
    public Vector2 ConfirmDialogTextSize = new(360f, 80f);
    /// <summary>
    /// This is the same mirrored pair as Apply/Reset, giving the dialog's buttons the same 20-pixel
    /// gap at ConfirmDialogButtonSize.
    /// </summary>
    public Vector2 ConfirmButtonOffset = new(-65f, 30f);
    public Vector2 CancelButtonOffset = new(65f, 30f);
    public Vector2 ConfirmDialogButtonSize = new(110f, 32f);

    // -- Search ---------------------------------------------------------
    public Vector2 SearchOffset = new(-305f, -30f);
    public Vector2 SearchSize = new(220f, 34f);
    public int     SearchFontSize = 16;
    public int     SearchCharacterLimit = 64;
    /// <summary>Initial (empty) height of the dropdown panel before it is sized.</summary>
    public float   SearchDropdownInitialHeight = 10f;
    public float   SearchTextPaddingX = 10f;
    public float   SearchTextPaddingY = 6f;
    public float   SearchDropdownGap = 6f;
    public int     SearchDropdownPadding = 8;
    public int     SearchDropdownSpacing = 4;
    public int     SearchMaxSuggestions = 10;
    /// <summary>Seconds of idle after the last keystroke before the matches are looked up.</summary>
    public float   SearchMarkTypedDelay = 0.2f;
    public float   SuggestionRowHeight = 26f;
    public float   SuggestionLabelPaddingX = 10f;
    public int     SuggestionFontSize = 14;
    public int     SearchGroupHeaderFontSize = 13;
    public float   SuggestionCountWidth = 44f;
    public float   SearchMoreHeight = 16f;

    // -- Tree viewport --------------------------------------------------
    /// <summary>Padding between the tree area and the window frame.</summary>
    public float   TreeFrameInset = 10f;
    /// <summary>Softness, in pixels, of the soft-edged viewport frame.</summary>
    public int     TreeEdgeSoftness = 64;
    /// <summary>
    /// These feed TreeContentInsets below, each less TreeFrameInset. The max values are negative,
    /// so they are negated there.
    /// </summary>
    public Vector2 TreeContentInsetMin = new(30f, 56f);
    public Vector2 TreeContentInsetMax = new(-30f, -80f);

    /// <summary>The tree content's insets (left, bottom, right, top) inside the frame.</summary>
    public Vector4 TreeContentInsets => new Vector4(
        TreeContentInsetMin.x - TreeFrameInset,
        TreeContentInsetMin.y - TreeFrameInset,
        -TreeContentInsetMax.x - TreeFrameInset,
        -TreeContentInsetMax.y - TreeFrameInset);

    /// <summary>Offset of the tree content's centre from the frame's centre.</summary>
    public Vector2 TreeContentCentre
    {
        get
        {
            // With the defaults the insets are (20, 46, 20, 70), so the centre comes out at (0,
            // -12). The larger top inset pulls the content 12 pixels below the frame's centre.
            Vector4 insets = TreeContentInsets;
            return new Vector2((insets.x - insets.z) * 0.5f, (insets.y - insets.w) * 0.5f);
        }
    }

    /// <summary>Zoom clamp floor.</summary>
    public float   ZoomFloor = 0.001f;

    // -- World framing --------------------------------------------------
    /// <summary>Extent a world is padded to for hover, edges and sector labels.</summary>
    public float   WorldPadding = 1800f;
    /// <summary>Smallest sector a world is padded to.</summary>
    public float   MinWorldSize = 5400f;
    public float   StretchDummySize = 10f;

    // -- Zoom and pan ---------------------------------------------------
    /// <summary>Size of the scroll content area.</summary>
    public Vector2 ContentSize = new(3600f, 3600f);
    /// <summary>
    /// StartZoom equals MaxZoom. At 0.0867 a 1500-pixel node covers about 130 screen pixels, and at
    /// MinZoom 0.009 about 13.5.
    /// </summary>
    public float   StartZoom = 0.0867f;
    /// <summary>
    /// Keep this above ZoomFloor's 0.001 and below MaxZoom.
    /// </summary>
    public float   MinZoom = 0.009f;
    public float   MaxZoom = 0.0867f;
    public float   ZoomFactorPerStep = 0.05f;
    /// <summary>Gamepad pan speed, in content pixels per second.</summary>
    public float   GamepadPanSpeed = 900f;
    /// <summary>Gamepad zoom rate, in power-of-two steps per second.</summary>
    public float   GamepadZoomStepsPerSecond = 8f;
    /// <summary>Exponential rate of the eased focus glide.</summary>
    public float   GamepadGlideSpeed = 10f;
    /// <summary>Mouse wheel zoom deadzone.</summary>
    public float   MouseWheelDeadzone = 0.001f;
    /// <summary>
    /// How far a content-drag can push X/Y beyond their base position, in
    /// content pixels.
    /// </summary>
    public float   ScrollExtraPadding = 16000f;

    // -- Connecting edges -----------------------------------------------
    /// <summary>A dim path's core thickness on screen, floored at this.</summary>
    public float   EdgeCoreMinPixels = 2f;
    /// <summary>A dim path feathers past its core by this on-screen reach.</summary>
    public float   EdgeFeatherPixels = 1f;
    /// <summary>A dim path's alpha is floored at this so it stays visible when zoomed out.</summary>
    public float   EdgeOverviewMinAlpha = 0.5f;
    /// <summary>Length of one dash+gap cycle along an unlearned path.</summary>
    public float   EdgeDashLength = 260f;
    /// <summary>Below this on-screen width a dim path draws solid instead of dashed.</summary>
    public float   EdgeDashMinPixels = 5f;
    /// <summary>Share of each dash cycle left unlit between dashes.</summary>
    public float   EdgeDashGapRatio = 0.7f;
    /// <summary>Zoom travel, in octaves, that refreshes the dim dashed paths' pattern.</summary>
    public float   EdgeRebuildZoomStep = 0.12f;

    // -- Nodes ----------------------------------------------------------
    public float   NodeSize = 1500f;
    /// <summary>
    /// An icon share of 0.64 over NodeBezelInner's 0.9 puts the bezel ring at about 0.711 of the
    /// node rect, before the shield's seam scale.
    /// </summary>
    public float   NodeIconShare = 0.64f;
    public float   MidIconShare = 0.6f;
    /// <summary>
    /// Must stay above zero, because the bezel's size is divided by it.
    /// </summary>
    public float   NodeBezelInner = 0.9f;
    /// <summary>Extra size applied to a node's icon.</summary>
    public float   NodeIconZoom = 1.15f;
    /// <summary>A minor boss node's icon target as a share of the minor node size.</summary>
    public float   MinorBossShare = 0.36f;
    /// <summary>How fast a hovered node's scale chases its target, per second.</summary>
    public float   NodeScaleAnimationSpeed = 16f;
    /// <summary>A node's scale stays inside this range.</summary>
    public float   NodeScaleMin = 0.5f;
    /// <summary>
    /// Keep SelectedNodeScale and the learn-pop scales inside this range.
    /// </summary>
    public float   NodeScaleMax = 3f;
    /// <summary>How much a hovered node grows, as a multiple of its laid-out size.</summary>
    public float   SelectedNodeScale = 1.6f;

    // -- Halo -----------------------------------------------------------
    /// <summary>Radius of a keystone's halo, as a multiple of the node size.</summary>
    public float KeystoneHaloRadiusFactor = 2f;
    /// <summary>Radius of a learned (non-keystone) node's halo glow, as a multiple of the node size.</summary>
    public float LearnedHaloRadiusFactor = 1.7f;
    /// <summary>Oscillation speed of the halo.</summary>
    public float KeystoneGlimmerSpeed = 2.5f;
    public float KeystoneGlimmerIntensity = 0.5f;

    // -- Mark outlines --------------------------------------------------
    /// <summary>Inner outline ring radius, as a multiple of the node size.</summary>
    public float MarkOutlineRadiusFactor = 1.10f;
    /// <summary>Outer concentric ring radius, also a multiple of the node size.</summary>
    public float MarkOuterOutlineRadiusFactor = 1.22f;

    // -- Apply wave -----------------------------------------------------
    /// <summary>How fast white light climbs a line, in content pixels per second.</summary>
    public float     LearnWaveSpeed = 12000f;
    /// <summary>The wave crosses the tree's farthest reach in no more than this many seconds.</summary>
    public float     LearnWaveMaxSeconds = 1.5f;
    /// <summary>Width of the travelling light ring, in content pixels.</summary>
    public float     LearnWaveWidth = 1600f;
    /// <summary>How fast the wave fades once it has reached its widest.</summary>
    public float     LearnWaveFadeSeconds = 0.8f;
    /// <summary>How long a node's glow takes to ramp up once the light reaches it.</summary>
    public float     LearnFlareRiseSeconds = 0.15f;
    /// <summary>How long the glow takes to settle back.</summary>
    public float     LearnFlareFadeSeconds = 0.9f;
    /// <summary>How far a node swells at its peak, as a multiple of its size.</summary>
    public float     LearnPopScale = 1.18f;
    /// <summary>The same, for a keystone.</summary>
    public float     LearnKeystonePopScale = 1.32f;
    /// <summary>How long a node holds its widest swell before settling back.</summary>
    public float     LearnPopHoldSeconds = 0.3f;
    /// <summary>Radius of the soft blur drawn where the light is crossing a line.</summary>
    public float     LearnSparkRadius = 240f;

    // -- Tree geometry --------------------------------------------------
    public float MinorNodeSize = 420f;
    /// <summary>
    /// Node sizes step 420, 900 and 1500 from minor through mid to NodeSize.
    /// </summary>
    public float MidNodeSize = 900f;
    public float EdgeInnerThickness = 60f;
    public float InnerRadius = 0f;
    public float RingSpacing = 1000f;
    public float NodePadding = 180f;
    public float SectorStartOffsetDeg = 77.14286f;

    // -- Sector labels --------------------------------------------------
    public float SectorLabelFontSize = 36f;
    /// <summary>Of the glyphs' width.</summary>
    public float SectorLabelBraidWidthFactor = 1.35f;
    public float SectorLabelBraidHeight = 14f;
    public float SectorLabelBraidGap = -4f;
    public Vector2 SectorLabelBraidShadeDistance = new(1f, -2f);
    public float SectorLabelOffset = 36f;
    /// <summary>Minimum gap between a label and the viewport edge.</summary>
    public float SectorLabelViewportEdgePadding = 24f;
    public float SectorLabelShowMarginFactor = 1.05f;
    public float SectorLabelFullPushPixels = 120f;
    public float SectorLabelGonePushPixels = 2400f;
    public float SectorLabelOtherGonePushPixels = 360f;
    /// <summary>Below this world radius a label anchors to the nearest nodes rather than a whole sector.</summary>
    public float SectorLabelFocusMinRadius = 3000f;
    public float SectorLabelFadeInSeconds = 0.2f;
    public float SectorLabelFadeOutSeconds = 0.8f;
    /// <summary>How fast a moving label closes on its target.</summary>
    public float SectorLabelSmoothingSpeed = 12f;
    public float SectorLabelAnchorClearancePadding = 14f;
    /// <summary>Used when the nodes a focused label would anchor to have no usable geometry.</summary>
    public float SectorLabelFallbackRadius = 3000f;

    /// <summary>The most a single edge is broken into.</summary>
    public int   EdgeMaxSegments = 24;
    /// <summary>Screen pixels the broken chain may deviate from the true curve.</summary>
    public float EdgeTolerance = 4f;
    public float HoverDelaySeconds = 0.15f;
    public float HoverTooltipWidth = 300f;
    public float HoverTooltipMinHeight = 72f;
    public float HoverTooltipMaxHeight = 480f;
    public float HoverTooltipPadding = 12f;
    public float HoverTooltipTitleHeight = 26f;
    public float HoverTooltipTitleSpacing = 6f;
    public float HoverTooltipMinBodyHeight = 20f;
    public float HoverTooltipClampMargin = 6f;
    public int HoverTooltipTitleFontSize = 18;
    public int HoverTooltipBodyFontSize = 14;
    /// <summary>The tooltip's star area at the title's right edge, and the gap kept clear between title text and it.</summary>
    public float HoverTooltipStarsWidth = 70f;
    /// <summary>
    /// With the 300-pixel width and 12 pixels of padding each side, the title keeps 300 - 24 - 70 -
    /// 6 = 200 pixels for its text.
    /// </summary>
    public float HoverTooltipTitleStarsGap = 6f;
    public Vector2 HoverTooltipOffsetFromNode = new(0f, 20f);

    /// <summary>The tooltip's point-spend line.</summary>
    public float HoverTooltipUnlockHeight = 34f;
    /// <summary>A thin divider line above the spend/requirements block.</summary>
    public float HoverTooltipSeparatorHeight = 1f;
    public float HoverTooltipSeparatorGap = 8f;
    /// <summary>One line per stat requirement inside the spend block.</summary>
    public float HoverTooltipRankRowHeight = 22f;
    public float HoverTooltipRankRowGap = 4f;
    public float HoverTooltipKeyGlyphHeight = 34f;
    public int HoverTooltipKeyGlyphFontSize = 20;

    public float KeyHintEntrySpacing = 20f;
    public float KeyHintPartSpacing = 5f;
    public int   KeyHintFontSize = 16;

    /// <summary>CostTokenPanel's point-cost readout.</summary>
    public float CostTokenSize = 26f;
    public int   CostTokenFontSize = 15;
    public float CostTokenRowGap = 4f;

    /// <summary>StatsPanel's character-stats overlay.</summary>
    public float StatsPanelWidth = 280f;
    public float StatsPanelPaddingH = 12f;
    public float StatsPanelPaddingV = 10f;
    public float StatsPanelTitleHeight = 26f;
    public float StatsPanelSepHeight = 1f;
    public float StatsPanelSepGap = 5f;
    public float StatsPanelRowHeight = 22f;
    public float StatsPanelRowSpacing = 4f;
    public float StatsPanelValueWidth = 80f;
    public float StatsPanelLabelGap = 8f;
    public int StatsPanelTitleFontSize = 16;
    /// <summary>
    /// StatsPanelRowFontSize also sizes the builds rename box below.
    /// </summary>
    public int StatsPanelRowFontSize = 16;
    /// <summary>Gap between the stats panel's two columns.</summary>
    public float StatsPanelColumnGap = 20f;
    /// <summary>A category header above each of the stats panel's groups.</summary>
    public float StatsPanelHeaderHeight = 24f;
    public int StatsPanelHeaderFontSize = 14;
    public float StatsPanelGroupGap = 8f;

    /// <summary>BuildsPanel's named-build list.</summary>
    public float BuildsPanelMaxWidth = 400f;
    /// <summary>At most this many build rows shown at once.</summary>
    public int BuildsPanelMaxListRows = 8;
    public float BuildsPanelRowPaddingX = 6f;
    public float BuildsPanelRowInfoGap = 12f;
    /// <summary>Height of the one-line rename input.</summary>
    public float BuildsPanelRenameTextHeight => Mathf.Ceil(StatsPanelRowFontSize * 1.25f);
    /// <summary>
    /// The rename height above is 16 × 1.25 = 20, rounded up, so it moves whenever
    /// StatsPanelRowFontSize changes.
    /// </summary>
    public float BuildsPanelRenameTextPaddingX = 6f;
    public int BuildsPanelNameKeystones = 8;
}
