using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace UI;

/// <summary>
/// View-side geometry: computes content size, world bounds, node
/// positions and zoom limits.
/// </summary>
internal static class TalentTreeLayoutCoordinator
{
    public static float TreeBaseSize { get; private set; }
    public static float AutoFitZoom { get; private set; }
    public static float MinZoom { get; private set; } = TalentUiLayout.Default.MinZoom;
    private static TalentUiLayout Layout => TalentUiLayout.Default;

    /// <summary>
    /// Viewport-aspect-aware content size. The base tree gets ScrollExtraPadding
    /// on each end, scaled per axis by the viewport's aspect. Along the
    /// viewport's long axis, the difference between the viewport's long and
    /// short sides (at StartZoom) is added as extra room.
    /// </summary>
    private static Vector2 ComputeContentSize(float vpW, float vpH)
    {
        float viewportLong = Mathf.Max(vpW, vpH);
        // The long axis gets the full padding and the short axis a share by aspect. With padding
        // 200 at 1920x1080, padX is 200 and padY is 112.5.
        float padX = Layout.ScrollExtraPadding * (vpW / viewportLong);
        float padY = Layout.ScrollExtraPadding * (vpH / viewportLong);

        float paddedBase = TreeBaseSize + 2f * padX;
        float shortBase = TreeBaseSize + 2f * padY;

        // Guards the division below against a zero or negative StartZoom.
        float startZoom = Mathf.Max(0.01f, Layout.StartZoom);
        // Positive on a landscape viewport, so the gap widens the content; negative on a portrait
        // one, so it heightens it instead. For example, 1920x1080 at StartZoom 0.8 adds 840 / 0.8
        // = 1050 to the width.
        float scaledShorter = (vpW - vpH) / startZoom;

        float contentW = scaledShorter > 0f ? paddedBase + scaledShorter : paddedBase;
        float contentH = scaledShorter > 0f ? shortBase : shortBase - scaledShorter;

        return new Vector2(contentW, contentH);
    }

    /// <summary>
    /// Computes the radial layout and assigns each node its position.
    /// </summary>
    public static RadialLayout.LayoutResult ApplyRadialLayout(TalentTreeView tree)
    {
        string[] sectorIds = SectorRegistry.GetOrderedIds();
        var layoutResult = RadialLayout.ComputePositionsNoOverlap(
            TalentRegistry.All,
            sectorIds,
            RadialLayoutParams.FromLayout(Layout));

        foreach (var kvp in layoutResult.Positions)
            tree.SetNodePosition(kvp.Key, kvp.Value);

        return layoutResult;
    }

    /// <summary>
    /// Recomputes the world size from the tree's bounds and the viewport, then
    /// recenters the content at StartZoom and recomputes the zoom limits.
    /// </summary>
    public static void ResizeWorldToFit(float maxRadius, TalentWindowView view, SectorLabelTracker labels)
    {
        // Tree diameter plus padding, never below MinWorldSize.
        TreeBaseSize = Mathf.Max(Layout.MinWorldSize, maxRadius * 2f + Layout.WorldPadding);

        float contentW = TreeBaseSize;
        float contentH = TreeBaseSize;
        if (view?.ViewportRt != null)
        {
            float vpW = view.ViewportRt.rect.width;
            float vpH = view.ViewportRt.rect.height;
            if (vpW > 0f && vpH > 0f)
            {
                Vector2 size = ComputeContentSize(vpW, vpH);
                contentW = size.x;
                contentH = size.y;
            }
        }

        if (view?.ContentRt != null) view.ContentRt.sizeDelta = new Vector2(contentW, contentH);
        if (view?.WorldRt != null) view.WorldRt.sizeDelta = new Vector2(contentW, contentH);

        if (view?.ScrollRect != null)
            view.ScrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);
        // Resets to the defaults first, so a zero-sized viewport does not keep limits from an
        // earlier size.
        AutoFitZoom = Layout.StartZoom;
        MinZoom = Layout.MinZoom;

        if (view?.ViewportRt != null && TreeBaseSize > 0f)
        {
            float vpW = view.ViewportRt.rect.width;
            float vpH = view.ViewportRt.rect.height;
            if (vpW > 0f && vpH > 0f)
                UpdateZoomLimits(vpW, vpH, labels);
        }
    }

    public static SectorLabelTracker InitSectorLabelTracker(
        TalentWindowView view,
        RadialLayout.LayoutResult layoutResult,
        IReadOnlyDictionary<string, RectTransform> nodeRects,
        SectorLabelTracker existing)
    {
        // The old tracker is destroyed even when no new one can be made, so two trackers never
        // coexist.
        if (existing != null)
        {
            existing.Cleanup();
            Object.Destroy(existing);
        }

        if (view == null || view.ViewportRt == null || view.WorldRt == null) return null;

        var parent = view.ViewportRt.parent;
        var host = parent != null ? parent.gameObject : view.ViewportRt.gameObject;
        var tracker = host.AddComponent<SectorLabelTracker>();
        tracker.Initialize(
            view.WorldRt, view.ViewportRt,
            layoutResult.SectorMidAngles, layoutResult.Positions, nodeRects,
            Layout, TalentUiTheme.Default);
        return tracker;
    }

    public static void RecalculateForViewport(TalentWindowView view, SectorLabelTracker labels)
    {
        // Does nothing until ResizeWorldToFit has set TreeBaseSize.
        if (view?.ViewportRt == null || view.ContentRt == null || TreeBaseSize <= 0f) return;

        float vpW = view.ViewportRt.rect.width;
        float vpH = view.ViewportRt.rect.height;
        if (vpW <= 0f || vpH <= 0f) return;

        var size = ComputeContentSize(vpW, vpH);
        view.ContentRt.sizeDelta = size;
        if (view.WorldRt != null) view.WorldRt.sizeDelta = size;

        UpdateZoomLimits(vpW, vpH, labels);
    }

    /// <summary>
    /// The fit zoom is where the tree fits the content area in its shorter
    /// dimension. The minimum zoom steps down with the fit when it falls below
    /// the layout's MinZoom, instead of clamping to it.
    /// </summary>
    private static void UpdateZoomLimits(float vpW, float vpH, SectorLabelTracker labels)
    {
        var insets = Layout.TreeContentInsets;
        float usableW = vpW - insets.x - insets.z;
        float usableH = vpH - insets.y - insets.w;
        float fitZoom = Mathf.Min(usableW, usableH) / TreeBaseSize;
        // Respect the sector labels too: the fit zoom is where the tree AND
        // its labels fit the content area.
        if (labels != null) fitZoom = Mathf.Min(fitZoom, labels.FitZoom(usableW, usableH));
        // Keeps the zoom positive when the insets or labels leave no usable room.
        fitZoom = Mathf.Max(fitZoom, Layout.ZoomFloor);

        // Lowers the minimum to the fit zoom so the whole tree stays reachable. It never rises
        // above the layout's MinZoom.
        MinZoom = Mathf.Min(Layout.MinZoom, fitZoom);
        // Unlike MinZoom, this stays within the layout's range, so it can sit above the true fit.
        AutoFitZoom = Mathf.Clamp(fitZoom, Layout.MinZoom, Layout.MaxZoom);
    }
}
