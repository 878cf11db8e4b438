using System.Linq;
using Core;
using TMPro;
using AssetResolver = Jotunn.Managers.AssetManager;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI;

/// <summary>
/// All UI sizes, colors, paddings, and timing constants for the talent-tree window. Values are plain
/// numbers in content-space or screen-fraction units — not serialized prefabs.
/// </summary>
internal sealed class TalentUiLayout
{
    /// <summary>Shared instance so code paths can read layout without constructing a new one each time.</summary>
    public static TalentUiLayout Default { get; } = new TalentUiLayout();

    /// <summary>Max fraction of screen width/height the tree window may occupy.</summary>
    public float WindowScreenFillRatio = 0.85f;

    /// <summary>Title text offset from top-center of the window panel.</summary>
    public Vector2 TitleOffset = new Vector2(0f, -30f);

    /// <summary>Title text rect size.</summary>
    public Vector2 TitleSize = new Vector2(500f, 40f);

    /// <summary>Title font size.</summary>
    public int TitleFontSize = 28;

    /// <summary>Close button offset from top-right corner.</summary>
    public Vector2 CloseButtonOffset = new Vector2(-20f, -20f);

    /// <summary>Close button rect size.</summary>
    public Vector2 CloseButtonSize = new Vector2(40f, 40f);

    /// <summary>Points token offset from top-left corner.</summary>
    public Vector2 PointsTokenOffset = new Vector2(30f, -30f);

    /// <summary>Points token rect size (square).</summary>
    public float PointsTokenSize = 32f;

    /// <summary>Points token font size.</summary>
    public int PointsTokenFontSize = 16;

    /// <summary>Stats button offset from top-left.</summary>
    public Vector2 StatsButtonOffset = new Vector2(380f, -30f);

    /// <summary>Stats button rect size.</summary>
    public Vector2 StatsButtonSize = new Vector2(70f, 28f);

    /// <summary>Apply button offset from bottom-center-left.</summary>
    public Vector2 ApplyButtonOffset = new Vector2(-65f, 30f);

    /// <summary>Apply button rect size.</summary>
    public Vector2 ApplyButtonSize = new Vector2(110f, 32f);

    /// <summary>Reset button offset from bottom-right area.</summary>
    public Vector2 ResetButtonOffset = new Vector2(65f, 30f);

    /// <summary>Reset button rect size.</summary>
    public Vector2 ResetButtonSize = new Vector2(110f, 32f);

    /// <summary>Confirm-reset inner dialog rect size.</summary>
    public Vector2 ConfirmDialogSize = new Vector2(420f, 170f);

    /// <summary>Dialog body text offset inside the dialog panel.</summary>
    public Vector2 ConfirmDialogTextOffset = new Vector2(0f, -40f);

    /// <summary>Dialog body text rect size.</summary>
    public Vector2 ConfirmDialogTextSize = new Vector2(360f, 80f);

    /// <summary>Confirm button offset (left half) inside the dialog.</summary>
    public Vector2 ConfirmButtonOffset = new Vector2(-65f, 30f);

    /// <summary>Cancel button offset (right half) inside the dialog.</summary>
    public Vector2 CancelButtonOffset = new Vector2(65f, 30f);

    /// <summary>Dialog confirm/cancel buttons rect size.</summary>
    public Vector2 ConfirmDialogButtonSize = new Vector2(110f, 32f);

    /// <summary>Search field offset.</summary>
    public Vector2 SearchOffset = new Vector2(-305f, -30f);

    /// <summary>Search field rect size.</summary>
    public Vector2 SearchSize = new Vector2(220f, 34f);

    /// <summary>Search field font size.</summary>
    public int SearchFontSize = 16;

    /// <summary>Maximum characters accepted by the search field.</summary>
    public int SearchCharacterLimit = 64;

    /// <summary>Initial height of the suggestion dropdown before it grows per result.</summary>
    public float SearchDropdownInitialHeight = 10f;

    /// <summary>Horizontal text padding inside the search field.</summary>
    public float SearchTextPaddingX = 10f;

    /// <summary>Vertical text padding inside the search field.</summary>
    public float SearchTextPaddingY = 6f;

    /// <summary>Vertical gap between field bottom and suggestions dropdown top.</summary>
    public float SearchDropdownGap = 6f;

    /// <summary>Uniform padding around suggestion rows inside the dropdown.</summary>
    public int SearchDropdownPadding = 8;

    /// <summary>Vertical spacing between suggestion rows (VerticalLayoutGroup).</summary>
    public int SearchDropdownSpacing = 4;

    /// <summary>Maximum number of suggestion rows shown in the dropdown.</summary>
    public int SearchMaxSuggestions = 10;

    /// <summary>Height of each suggestion row.</summary>
    public float SuggestionRowHeight = 26f;

    /// <summary>Horizontal text padding inside one suggestion row.</summary>
    public float SuggestionLabelPaddingX = 10f;

    /// <summary>Suggestion row font size.</summary>
    public int SuggestionFontSize = 14;

    /// <summary>
    /// Padding around the tree area inside the window, expressed as (left, bottom) and (right, top)
    /// mins/offsets from the panel's corners.
    /// </summary>
    public Vector2 TreeAreaPaddingMin = new Vector2(20f, 20f);

    /// <summary>Right/top padding for the tree area (typically negative to inset from edges).</summary>
    public Vector2 TreeAreaPaddingMax = new Vector2(-20f, -70f);

    /// <summary>Padding applied to the scroll viewport inside the tree area.</summary>
    public Vector2 ViewportPaddingMin = new Vector2(10f, 10f);

    /// <summary>Viewport right/top padding.</summary>
    public Vector2 ViewportPaddingMax = new Vector2(-10f, -10f);

    /// <summary>Size of the root content rect hosting the world pan layer.</summary>
    public Vector2 ContentSize = new Vector2(3600f, 3600f);

    /// <summary>Initial zoom scale applied to the zoom layer on open.</summary>
    public float StartZoom = 0.13f;

    /// <summary>Minimum zoom scale allowed when scrolling out.</summary>
    public float MinZoom = 0.04f;

    /// <summary>Maximum zoom scale allowed when scrolling in.</summary>
    public float MaxZoom = 0.13f;

    /// <summary>Zoom multiplier per scroll step at the current scale.</summary>
    public float ZoomFactorPerStep = 0.05f;

    /// <summary>Pan speed for the gamepad left stick at full deflection.</summary>
    public float GamepadPanSpeed = 900f;

    /// <summary>Speed of the gamepad zoom axis, in zoom steps per second at full deflection.</summary>
    public float GamepadZoomStepsPerSecond = 8f;

    /// <summary>Exponential-approach rate for re-centering on set/jump targets, in s^-1.</summary>
    public float GamepadGlideSpeed = 10f;

    /// <summary>Virtual-scroll padding: total interactive extent beyond the content rect, in content units.</summary>
    public float ScrollExtraPadding = 8000f;

    /// <summary>Regular node diameter, content-space units.</summary>
    public float NodeSize = 700f;

    /// <summary>Outer grey edge ring of the node border sprite, in sprite pixels.</summary>
    public float NodeGreyEdgeThickness = 25f;

    /// <summary>Colored accent ring just inside the grey edge, in sprite pixels.</summary>
    public float NodeAccentRingThickness = 35f;

    /// <summary>Hard floor on the icon inner-rect size.</summary>
    public float NodeIconMinSize = 4f;

    /// <summary>Generic rendered annulus thickness used by icon and border artwork.</summary>
    public float NodeFrameThickness = 28f;

    /// <summary>Font size for the "1/3"-style ranked node text.</summary>
    public int NodeButtonStyleFontSize = 16;

    /// <summary>
    /// Frame-rate-independent speed constant for the per-node selection-scale lerp.
    /// </summary>
    public float NodeScaleAnimationSpeed = 16f;

    /// <summary>Per-node scale floor.</summary>
    public float NodeScaleMin = 0.5f;

    /// <summary>Per-node scale ceiling.</summary>
    public float NodeScaleMax = 3f;

    /// <summary>Scale a selected node animates to, via <c>SetScaleTarget</c>.</summary>
    public float SelectedNodeScale = 1.6f;

    /// <summary>Node diameter for "minor" talent-tree nodes.</summary>
    public float MinorNodeSize = 220f;

    /// <summary>Padding ring (content-space units) between the minor node's outer edge and its icon disc.</summary>
    public float MinorNodeIconPadding = 12f;

    /// <summary>Minor-node frame thickness.</summary>
    public float MinorNodeFrameThickness = 28f;

    /// <summary>Node diameter for "mid" talent-tree nodes — between MinorNodeSize and NodeSize.</summary>
    public float MidNodeSize = 500f;

    /// <summary>Edge artwork only: grey band thickness (sprite pixels) on both sides of the edge's line.</summary>
    public float EdgeBorderThickness = 70f;

    /// <summary>
    /// Edge artwork only: half-width (sprite pixels) of the dark border channel behind the line.
    /// </summary>
    public float EdgeInnerThickness = 40f;

    /// <summary>
    /// Inner radius of the polar grid; rings are placed outward from here.
    /// </summary>
    public float InnerRadius = 0f;

    /// <summary>Radial distance between consecutive sector rings.</summary>
    public float RingSpacing = 1000f;

    /// <summary>Padding between adjacent nodes, carried into the radial layout parameters.</summary>
    public float NodePadding = 120f;

    /// <summary>
    /// Rotation offset for radial layouts, in degrees, added to every sector's start angle.
    /// </summary>
    public float SectorStartOffsetDeg = 60f;

    /// <summary>Font size for sector name labels.</summary>
    public int SectorLabelFontSize = 32;

    /// <summary>Radial offset of sector labels.</summary>
    public float SectorLabelOffset = 36f;

    /// <summary>
    /// Minimum distance a sector label must keep from every viewport edge, in screen px.
    /// </summary>
    public float SectorLabelViewportEdgePadding = 24f;

    /// <summary>
    /// Multiplier applied to a sector label's measured text width when deciding whether that label shows.
    /// </summary>
    public float SectorLabelShowMarginFactor = 1.05f;

    /// <summary>
    /// Exponential-decay rate for a sector label's <c>CanvasGroup.alpha</c> fade-in/out when its visibility flips.
    /// </summary>
    public float SectorLabelFadeSpeed = 6f;

    /// <summary>
    /// Exponential-decay rate for a label's screen-anchor smoothing.
    /// </summary>
    public float SectorLabelSmoothingSpeed = 12f;

    /// <summary>
    /// Breathing room (screen px) kept between a clamped label and the nodes near it.
    /// </summary>
    public float SectorLabelAnchorClearancePadding = 14f;

    /// <summary>
    /// Layout-rect size of the sector label.
    /// </summary>
    public Vector2 SectorLabelSize = new Vector2(440f, 60f);

    /// <summary>
    /// Fallback label radius when a sector has no usable node to place its label from.
    /// </summary>
    public float SectorLabelFallbackRadius = 2000f;

    /// <summary>
    /// Drop-shadow outline distance for sector labels.
    /// </summary>
    public Vector2 SectorLabelOutlineDistance = new Vector2(3f, -3f);

    /// <summary>
    /// Sample points per connection curve.
    /// </summary>
    public int BezierSegments = 24;

    /// <summary>
    /// Bezier control-point displacement relative to the connected segment's own radial distance.
    /// </summary>
    public float BezierCurvature = 0.1f;

    /// <summary>
    /// Padding around the bounding box when computing world size for the stretch child.
    /// </summary>
    public float WorldPadding = 1200f;

    /// <summary>
    /// Floor for the world-space extent, a backstop for a tiny tree.
    /// </summary>
    public float MinWorldSize = 3600f;

    /// <summary>
    /// Placeholder size on the stretch child until the first world size is computed.
    /// </summary>
    public float StretchDummySize = 10f;

    /// <summary>
    /// Seconds the pointer must rest on a node before its tooltip shows.
    /// </summary>
    public float HoverDelaySeconds = 0.15f;

    /// <summary>Tooltip panel width.</summary>
    public float HoverTooltipWidth = 300f;

    /// <summary>Minimum tooltip panel height.</summary>
    public float HoverTooltipMinHeight = 72f;

    /// <summary>Maximum tooltip panel height; overflow is clipped.</summary>
    public float HoverTooltipMaxHeight = 480f;

    /// <summary>Inner padding applied around the tooltip body text.</summary>
    public float HoverTooltipPadding = 12f;

    /// <summary>Tooltip title text block height.</summary>
    public float HoverTooltipTitleHeight = 26f;

    /// <summary>Vertical gap between the title and description columns.</summary>
    public float HoverTooltipTitleSpacing = 6f;

    /// <summary>Minimum height of the tooltip body text block.</summary>
    public float HoverTooltipMinBodyHeight = 20f;

    /// <summary>Margin kept between the tooltip and the viewport edges when clamping it.</summary>
    public float HoverTooltipClampMargin = 6f;

    /// <summary>Tooltip title font size.</summary>
    public int HoverTooltipTitleFontSize = 18;

    /// <summary>Tooltip body font size.</summary>
    public int HoverTooltipBodyFontSize = 14;

    /// <summary>Reserved star-strip column width inside the tooltip header.</summary>
    public float HoverTooltipStarsWidth = 70f;

    /// <summary>Gap between the title and the reserved star-strip column.</summary>
    public float HoverTooltipTitleStarsGap = 6f;

    /// <summary>Offset of the tooltip relative to the hovered node before being clamped onto the viewport.</summary>
    public Vector2 HoverTooltipOffsetFromNode = new Vector2(0f, 20f);

    /// <summary>Collapsed height of the unlock details area.</summary>
    public float HoverTooltipUnlockHeight = 34f;

    /// <summary>Height of the tooltip separator line.</summary>
    public float HoverTooltipSeparatorHeight = 1f;

    /// <summary>Vertical gap around the tooltip separator line.</summary>
    public float HoverTooltipSeparatorGap = 8f;

    /// <summary>
    /// Height of each greyed point-row under the skill title divider.
    /// </summary>
    public float HoverTooltipRankRowHeight = 22f;

    /// <summary>Vertical gap between greyed point-rows.</summary>
    public float HoverTooltipRankRowGap = 4f;

    /// <summary>Height of the collapsible unlock/cost details strip.</summary>
    public float HoverTooltipKeyGlyphHeight = 34f;

    /// <summary>Tooltip glyph font size.</summary>
    public int HoverTooltipKeyGlyphFontSize = 20;

    /// <summary>Uniform size of a single cost-token chip (icon sits inside, count text to its right).</summary>
    public float CostTokenSize = 18f;

    /// <summary>Cost token font size.</summary>
    public int CostTokenFontSize = 11;

    /// <summary>Vertical gap on the driven token layout group between consecutive cost groups.</summary>
    public float CostTokenRowGap = 4f;

    /// <summary>Stats panel width.</summary>
    public float StatsPanelWidth = 280f;

    /// <summary>Horizontal inner padding in the stats panel.</summary>
    public float StatsPanelPaddingH = 12f;

    /// <summary>Vertical inner padding in the stats panel.</summary>
    public float StatsPanelPaddingV = 10f;

    /// <summary>Height reserved for the "Stats" title row.</summary>
    public float StatsPanelTitleHeight = 26f;

    /// <summary>Height of the separator line under the title.</summary>
    public float StatsPanelSepHeight = 1f;

    /// <summary>Vertical gap above and below the stat separator line.</summary>
    public float StatsPanelSepGap = 5f;

    /// <summary>Height of each stat row.</summary>
    public float StatsPanelRowHeight = 22f;

    /// <summary>Vertical spacing between stat rows.</summary>
    public float StatsPanelRowSpacing = 4f;

    /// <summary>Reserved width for the value column in stat rows (right aligned).</summary>
    public float StatsPanelValueWidth = 80f;

    /// <summary>Stats panel title font size.</summary>
    public int StatsPanelTitleFontSize = 16;

    /// <summary>Stats panel row font size.</summary>
    public int StatsPanelRowFontSize = 16;

    /// <summary>Smallest mouse wheel delta treated as a deliberate scroll-zoom step. Absorbs the tiny nonzero wheel deltas some devices report while idle.
    /// </summary>
    public float MouseWheelDeadzone = 0.001f;

    /// <summary>Horizontal spacing between entries in the gamepad key-hint strip.
    /// </summary>
    public float KeyHintEntrySpacing = 20f;

    /// <summary>Gap between a single hint entry's own icon and its label.</summary>
    public float KeyHintPartSpacing = 5f;

    /// <summary>Key-hint font size.</summary>
    public int KeyHintFontSize = 16;
}
