using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Computes layout, applies it to the UI, and keeps world/content/scroll sizes in
    /// sync with the viewport. Extracted from TalentWindow.
    /// </summary>
    internal static class TalentTreeLayoutCoordinator
    {
        /// <summary>Side of the world square (= max(min world size, 2·R + padding)) in pixels.</summary>
        public static float TreeBaseSize { get; private set; }

        /// <summary>Auto-fit zoom computed from viewport vs base size.</summary>
        public static float AutoFitZoom { get; private set; }

        private static TalentUiLayout Layout => TalentUiLayout.Default;

        /// <summary>
        /// Computes content size from the tree base size plus padding, with extra space
        /// along the longer viewport dimension so there is idle space when the window is non-square.
        /// </summary>
        private static Vector2 ComputeContentSize(float vpW, float vpH)
        {
            // Both pads are scaled by the viewport side over the larger side, so the longer axis
            // gets the full ScrollExtraPadding and the shorter one a proportional share; with a
            // 1600x900 viewport and padding 200, x gets 200 and y 112.5.
            float minDim = Mathf.Max(vpW, vpH);
            float extraPad = Layout.ScrollExtraPadding * (vpW / minDim);
            float padY = Layout.ScrollExtraPadding * (vpH / minDim);
            float tw = TreeBaseSize + 2f * extraPad;
            float th = TreeBaseSize + 2f * padY;

            // The clamp keeps the division below finite if StartZoom is configured as zero or
            // negative.
            float startZoom = Mathf.Max(0.01f, (float)Layout.StartZoom);
            // The width-height difference is converted into unscaled content units so it still
            // fills the screen at the starting zoom; 1600x900 at zoom 0.5 adds 1400.
            float startZoomDiff = (vpW - vpH) / startZoom;
            // Only one axis grows: a wide viewport widens the content, a tall one (negative
            // difference) makes the content taller by the same amount.
            float extrax = startZoomDiff > 0 ? tw + startZoomDiff : tw;
            float extray = startZoomDiff > 0 ? th : th - startZoomDiff;
            return new Vector2(extrax, extray);
        }

        /// <summary>Lays out nodes radially and writes positions to nodes (with no-overlap fallback).</summary>
        public static RadialLayout.LayoutResult ApplyRadialLayout(TalentTreeView tree)
        {
            // Sector order from the registry decides the angular placement of sectors, so a
            // different order rotates the tree.
            string[] orderedSectorIds = Core.SectorRegistry.GetOrderedIds();
            RadialLayoutParams parms = RadialLayoutParams.FromLayout(Layout);
            var layoutResult = RadialLayout.ComputePositionsNoOverlap(
                Core.TalentRegistry.All, orderedSectorIds, parms);
            // Positions are written for every id the layout returned; nodes it does not cover keep
            // their earlier position.
            foreach (var kv in layoutResult.Positions)
                tree.SetNodePosition(kv.Key, kv.Value);
            return layoutResult;
        }

        /// <summary>
        /// Sets the world/content/scroll sizes based on the maximum ring radius and the
        /// viewport aspect ratio.
        /// </summary>
        public static void ResizeWorldToFit(float maxRadius, TalentWindowView view)
        {
            // The world is never smaller than MinWorldSize; for a tree of radius 1000 and padding
            // 200 it is 2200 pixels wide unless the minimum is larger.
            TreeBaseSize = Mathf.Max(Layout.MinWorldSize, maxRadius * 2f + Layout.WorldPadding);

            float treeW = TreeBaseSize;
            float treeH = TreeBaseSize;

            // A viewport of zero size, before the first layout pass, falls back to a plain square
            // world of TreeBaseSize.
            if (view?.ViewportRt != null)
            {
                float vpW = view.ViewportRt.rect.width;
                float vpH = view.ViewportRt.rect.height;
                if (vpW > 0f && vpH > 0f)
                {
                    var size = ComputeContentSize(vpW, vpH);
                    treeW = size.x;
                    treeH = size.y;
                }
            }

            if (view?.ContentRt != null)
                view.ContentRt.sizeDelta = new Vector2(treeW, treeH);
            if (view?.WorldRt != null)
                view.WorldRt.sizeDelta = new Vector2(treeW, treeH);
            // Path and node layers get the same size as the world so their centred coordinates
            // line up with node positions.
            if (view?.PathsRootRt != null)
                SetupWorldLayer(view.PathsRootRt, treeW, treeH);
            if (view?.NodesRootRt != null)
                SetupWorldLayer(view.NodesRootRt, treeW, treeH);

            // Recentring here assumes the content was just resized; scrolling from before the
            // resize is discarded.
            if (view?.ScrollRect != null)
                view.ScrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);

            // StartZoom stays as the result if the viewport has no size yet.
            AutoFitZoom = (float)Layout.StartZoom;
            if (view?.ViewportRt != null && TreeBaseSize > 0f)
            {
                float vpW = view.ViewportRt.rect.width;
                float vpH = view.ViewportRt.rect.height;
                if (vpW > 0f && vpH > 0f)
                {
                    // Fits the whole square tree into the shorter viewport side with a 10% margin,
                    // then keeps it inside the allowed zoom range; a 900-high viewport and a 2200
                    // tree give about 0.37.
                    float s = Mathf.Min(vpW / TreeBaseSize, vpH / TreeBaseSize) * 0.9f;
                    AutoFitZoom = Mathf.Clamp(s, Layout.MinZoom, Layout.MaxZoom);
                }
            }
        }

        /// <summary>
        /// (Re)creates the <see cref="SectorLabelTracker"/>. Returns the new instance (or
        /// null if the UI roots are missing). Any existing instance is torn down first.
        /// </summary>
        public static SectorLabelTracker InitSectorLabelTracker(
            TalentWindowView view,
            RadialLayout.LayoutResult layoutResult,
            Dictionary<string, RectTransform> nodeRects,
            SectorLabelTracker existing)
        {
            // The previous tracker is cleaned up and destroyed before a new one is added, so a
            // rebuild never leaves two trackers updating labels.
            if (existing != null)
            {
                existing.Cleanup();
                Object.Destroy(existing);
            }

            if (view?.ViewportRt == null || view.WorldRt == null || view.ContentRt == null)
                return null;

            // The tracker lives on the viewport's parent when there is one, otherwise on the
            // viewport itself.
            var go = view.ViewportRt.parent?.gameObject ?? view.ViewportRt.gameObject;
            var tracker = go.AddComponent<SectorLabelTracker>();
            tracker.Initialize(
                view.WorldRt, view.ViewportRt, view.ContentRt,
                layoutResult.SectorMidAngles, layoutResult.Positions, nodeRects);
            return tracker;
        }

        /// <summary>
        /// Recalculates content size and zoom when the viewport changes (safety net).
        /// </summary>
        public static void RecalculateForViewport(TalentWindowView view)
        {
            // Does nothing before ResizeWorldToFit has set a positive TreeBaseSize.
            if (view?.ViewportRt == null || view.ContentRt == null || TreeBaseSize <= 0f) return;

            float vpW = view.ViewportRt.rect.width;
            float vpH = view.ViewportRt.rect.height;
            if (vpW <= 0f || vpH <= 0f) return;

            var size = ComputeContentSize(vpW, vpH);
            // Unlike ResizeWorldToFit, the scroll position is left where it is, so reopening keeps
            // the player's view.
            view.ContentRt.sizeDelta = size;
            if (view.WorldRt != null) view.WorldRt.sizeDelta = size;

            float s = Mathf.Min(vpW / TreeBaseSize, vpH / TreeBaseSize) * 0.9f;
            AutoFitZoom = Mathf.Clamp(s, Layout.MinZoom, Layout.MaxZoom);
        }

        private static void SetupWorldLayer(RectTransform rt, float width, float height)
        {
            if (rt == null) return;
            UiFactory.SetCenter(rt, Vector2.zero, new Vector2(width, height));
        }
    }
}
