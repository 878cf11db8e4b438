/*
 * Places one text label per sector of a radial talent graph. The labels sit on an overlay drawn
 * above the viewport, outside the sector's outermost node, and stay inside the visible area.
 * Initialize groups node positions by the text before each talent id's first dot. It takes each
 * sector's farthest radius and bounding box, places an anchor along the sector's mid angle and
 * builds the label objects. Each frame, LateUpdate maps anchors and bounds into overlay space,
 * pushes each label outward, clamps it to the viewport and fades it by whether the sector's bounds
 * overlap the view. Initialize calls Cleanup first, so calling it again replaces the earlier
 * labels and overlay.
 */
using System;
using System.Collections.Generic;
using Core;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Runs LateUpdate after scripts with a lower execution order, so it reads the world transform
    /// after their changes in the same frame.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public sealed class SectorLabelTracker : MonoBehaviour
    {
        /// <summary>
        /// One entry per sector that resolved in SectorRegistry; this list owns the label
        /// GameObjects, which Cleanup destroys.
        /// </summary>
        private readonly List<SectorLabel> _labels = new List<SectorLabel>();
        /// <summary>
        /// Reused for the four bound corners in SectorIntersectsViewport so no array is allocated
        /// per label per frame.
        /// </summary>
        private readonly Vector2[] _cornerBuffer = new Vector2[4];

        /// <summary>
        /// Space in which node positions, anchors and bounds are given; LateUpdate maps it into
        /// overlay space every frame.
        /// </summary>
        private RectTransform _worldRt;
        private RectTransform _viewportRt;
        private RectTransform _contentRt;
        /// <summary>
        /// Created by EnsureOverlay as a sibling of the viewport; null until then and again after
        /// Cleanup.
        /// </summary>
        private RectTransform _overlayRt;

        private int _baseFontSize;
        private float _labelOffset;
        private float _edgePadding;
        private float _showMarginFactor;
        private float _fadeSpeed;
        private float _smoothingSpeed;
        private float _anchorClearancePadding;

        /// <summary>
        /// Talent ids in nodePositions are expected as "sector.rest", and mid angles are in
        /// degrees. If any transform is null, it returns after storing them, leaving existing
        /// labels in place and the layout values unloaded.
        /// </summary>
        public void Initialize(RectTransform worldRt, RectTransform viewportRt, RectTransform contentRt,
            Dictionary<string, float> sectorMidAngles, Dictionary<string, Vector2> nodePositions,
            Dictionary<string, RectTransform> nodeRects)
        {
            _worldRt = worldRt;
            _viewportRt = viewportRt;
            _contentRt = contentRt;

            if (_worldRt == null || _viewportRt == null || _contentRt == null)
                return;

            var layout = TalentUiLayout.Default;
            _baseFontSize = layout.SectorLabelFontSize;
            _labelOffset = layout.SectorLabelOffset;
            _edgePadding = layout.SectorLabelViewportEdgePadding;
            _showMarginFactor = layout.SectorLabelShowMarginFactor;
            _fadeSpeed = layout.SectorLabelFadeSpeed;
            _smoothingSpeed = layout.SectorLabelSmoothingSpeed;
            _anchorClearancePadding = layout.SectorLabelAnchorClearancePadding;

            // Cleanup destroys and nulls the overlay, so EnsureOverlay always builds a fresh one
            // here; Destroy is deferred, so the old overlay lingers until the frame ends.
            Cleanup();
            EnsureOverlay();

            var farthestNodeRadius =
                new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

            var sectorMinPos =
                new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

            var sectorMaxPos =
                new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

            // For example, "fire.blast.2" goes to sector "fire", and ids with no dot are skipped.
            // The comparers ignore case, so "Fire" and "fire" merge. The radius is the distance
            // from the world-local origin.
            foreach (var kvp in nodePositions)
            {
                var talentId = kvp.Key;
                var dot = talentId.IndexOf('.');
                if (dot < 0)
                    continue;

                var sectorId = talentId.Substring(0, dot);
                var pos = kvp.Value;
                var radius = pos.magnitude;

                if (!farthestNodeRadius.TryGetValue(sectorId, out var prevMax) || radius > prevMax)
                    farthestNodeRadius[sectorId] = radius;

                // The first node seeds both corners, and later ones widen the box: (10,5) then
                // (-3,8) gives min (-3,5) and max (10,8).
                if (!sectorMinPos.ContainsKey(sectorId))
                {
                    sectorMinPos[sectorId] = pos;
                    sectorMaxPos[sectorId] = pos;
                }
                else
                {
                    var min = sectorMinPos[sectorId];
                    var max = sectorMaxPos[sectorId];

                    sectorMinPos[sectorId] = new Vector2(
                        Mathf.Min(min.x, pos.x),
                        Mathf.Min(min.y, pos.y));

                    sectorMaxPos[sectorId] = new Vector2(
                        Mathf.Max(max.x, pos.x),
                        Mathf.Max(max.y, pos.y));
                }
            }

            // Sectors with no nodes get the fallback radius and zero bounds.
            // SectorIntersectsViewport treats zero bounds as always visible.
            foreach (var kvp in sectorMidAngles)
            {
                var sectorId = kvp.Key;
                var midAngleDeg = kvp.Value;

                var def = SectorRegistry.Get(sectorId);
                if (def == null)
                    continue;

                var name = string.IsNullOrWhiteSpace(def.DisplayName) ? def.Id : def.DisplayName;

                var nodeRadius =
                    farthestNodeRadius.TryGetValue(sectorId, out var r)
                        ? r
                        : TalentUiLayout.Default.SectorLabelFallbackRadius;

                // Pushes the anchor past the edge of the outermost node rather than its center.
                // With a radius of 300, a largest node of 64x64 and padding 8, the result is 300 +
                // 32 + 8 = 340. At 90° that gives an anchor of (0,340).
                var nodeClearance = ComputeSectorAnchorClearance(sectorId, nodeRects, _anchorClearancePadding);
                var radius = nodeRadius + nodeClearance;

                // The angle is measured counterclockwise from +x, so 0° gives (1,0) and 90° gives
                // (0,1).
                var deg2Rad = midAngleDeg * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(deg2Rad), Mathf.Sin(deg2Rad));
                var anchor = dir * radius;

                var minWorld = sectorMinPos.TryGetValue(sectorId, out var minV)
                    ? minV
                    : Vector2.zero;

                var maxWorld = sectorMaxPos.TryGetValue(sectorId, out var maxV)
                    ? maxV
                    : Vector2.zero;

                // The direction is stored so LateUpdate can push the label outward in overlay
                // space.
                var lbl = new SectorLabel
                {
                    SectorId = sectorId,
                    Accent = def.Accent,
                    MidAngleDeg = midAngleDeg,
                    DirWorldLocal = dir,
                    AnchorWorldLocal = anchor,
                    BoundsMinWorldLocal = minWorld,
                    BoundsMaxWorldLocal = maxWorld
                };

                BuildLabel(lbl, name);
                _labels.Add(lbl);
            }
        }

        /// <summary>
        /// Re-reads display names and uppercases them as BuildLabel does. Unlike Initialize, a
        /// missing definition falls back to the sector id instead of being skipped.
        /// </summary>
        public void RefreshLabelText()
        {
            foreach (var lbl in _labels)
            {
                if (lbl?.Text == null)
                    continue;

                var def = SectorRegistry.Get(lbl.SectorId);
                var name = def != null && !string.IsNullOrWhiteSpace(def.DisplayName)
                    ? def.DisplayName
                    : lbl.SectorId;

                lbl.Text.text = name.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Can be called repeatedly. Destroy is deferred to the end of the frame, but references
        /// are cleared at once, so LateUpdate stops touching the objects immediately.
        /// </summary>
        public void Cleanup()
        {
            foreach (var lbl in _labels)
                if (lbl?.Rt != null)
                    UnityEngine.Object.Destroy(lbl.Rt.gameObject);

            _labels.Clear();

            if (_overlayRt != null)
            {
                UnityEngine.Object.Destroy(_overlayRt.gameObject);
                _overlayRt = null;
            }
        }

        /// <summary>
        /// The overlay belongs to the viewport's parent, so it is removed explicitly with this
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Copies the viewport's anchors, pivot and offsets so the overlay covers the same rect.
        /// WorldLocalToOverlay returns positions relative to this pivot, while labels are anchored
        /// at the overlay center. The two agree when the viewport's pivot is centered.
        /// </summary>
        private void EnsureOverlay()
        {
            if (_overlayRt != null)
                return;

            if (_viewportRt == null)
                return;

            var overlayGo = new GameObject("SectorLabelsOverlay", typeof(RectTransform));
            overlayGo.transform.SetParent(_viewportRt.parent, false);

            _overlayRt = overlayGo.transform as RectTransform;
            _overlayRt.anchorMin = _viewportRt.anchorMin;
            _overlayRt.anchorMax = _viewportRt.anchorMax;
            _overlayRt.pivot = _viewportRt.pivot;
            _overlayRt.offsetMin = _viewportRt.offsetMin;
            _overlayRt.offsetMax = _viewportRt.offsetMax;
            // Being the last sibling, it is drawn after the viewport, so the labels render above
            // the graph.
            _overlayRt.SetAsLastSibling();
        }

        /// <summary>
        /// Needs _overlayRt set by EnsureOverlay. The label starts at the overlay center and is
        /// moved by LateUpdate.
        /// </summary>
        private void BuildLabel(SectorLabel label, string name)
        {
            var host = new GameObject("SectorLabel_" + label.SectorId, typeof(RectTransform));
            host.transform.SetParent(_overlayRt, false);

            var rt = host.transform as RectTransform;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            var layout = TalentUiLayout.Default;
            var theme = TalentUiTheme.Default;
            
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = layout.SectorLabelSize;
            rt.localRotation = Quaternion.identity;

            // The overflow modes let long names extend past sizeDelta. Disabling raycasts here and
            // on the CanvasGroup keeps the labels from catching clicks meant for the nodes
            // beneath.
            var txt = host.AddComponent<Text>();
            txt.text = name.ToUpperInvariant();
            txt.font = GUIManager.Instance.AveriaSerifBold;
            txt.fontSize = _baseFontSize;
            txt.color = new Color(
                label.Accent.r,
                label.Accent.g,
                label.Accent.b,
                theme.SectorLabelTextAlpha);
            txt.alignment = TextAnchor.MiddleCenter;
            txt.horizontalOverflow = HorizontalWrapMode.Overflow;
            txt.verticalOverflow = VerticalWrapMode.Overflow;
            txt.raycastTarget = false;

            var outline = host.AddComponent<Outline>();
            outline.effectColor = theme.SectorLabelOutlineColor;
            outline.effectDistance = layout.SectorLabelOutlineDistance;

            var cg = host.AddComponent<CanvasGroup>();
            cg.blocksRaycasts = false;
            cg.interactable = false;
            // Starts invisible so each label fades in over its first frames rather than popping
            // in.
            cg.alpha = 0f;

            label.Rt = rt;
            label.Text = txt;
            label.Cg = cg;
        }

        private void LateUpdate()
        {
            if (_worldRt == null || _overlayRt == null)
                return;

            var overlayRect = _overlayRt.rect;
            var overlayW = overlayRect.width;
            var overlayH = overlayRect.height;

            // Skips frames before layout has given the overlay a size.
            if (overlayW <= 0f || overlayH <= 0f)
                return;

            var halfW = overlayW * 0.5f;
            var halfH = overlayH * 0.5f;

            // The visibility window is the half size minus padding, floored at 10. A width of 300
            // with padding 20 gives 130, while a width of 30 gives -5 and becomes 10.
            var clampHalfW = Mathf.Max(10f, halfW - _edgePadding);
            var clampHalfH = Mathf.Max(10f, halfH - _edgePadding);

            foreach (var lbl in _labels)
            {
                if (lbl?.Rt == null)
                    continue;

                var anchorOverlay = WorldLocalToOverlay(lbl.AnchorWorldLocal);
                var dirOverlay = WorldLocalToOverlayDirection(lbl.DirWorldLocal);

                // The mapped direction collapses if the world transform is scaled near zero. In
                // that case the raw mid angle is used in overlay axes.
                if (dirOverlay.sqrMagnitude < 0.0001f)
                {
                    var ang = lbl.MidAngleDeg * Mathf.Deg2Rad;
                    dirOverlay = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                }

                dirOverlay.Normalize();

                // Adds half the label's larger side so the label's edge, not its center, sits the
                // offset away: offset 12 and a 160x30 label give 92.
                var outwardOffset = _labelOffset +
                                    Mathf.Max(lbl.Rt.rect.width, lbl.Rt.rect.height) * 0.5f;

                var targetPos = anchorOverlay + dirOverlay * outwardOffset;

                // The clamp uses the full half size, while visibility uses the already padded half
                // size scaled by the margin factor.
                var clampedPos = ClampLabelInsideViewport(
                    targetPos,
                    lbl.Rt,
                    halfW,
                    halfH,
                    _edgePadding);

                var intersects = SectorIntersectsViewport(
                    lbl,
                    clampHalfW,
                    clampHalfH);

                var targetAlpha = intersects ? 1f : 0f;

                // Linear fade on unscaled time, so it runs while Time.timeScale is 0. With a fade
                // speed of 4, a full fade takes 0.25 s.
                lbl.Cg.alpha = Mathf.MoveTowards(
                    lbl.Cg.alpha,
                    targetAlpha,
                    Time.unscaledDeltaTime * _fadeSpeed);

                // Eases toward the target. At 60 fps with a smoothing speed of 10, each frame
                // covers about a sixth of the remaining distance. Lerp clamps t at 1, so a long
                // frame snaps the label into place.
                lbl.Rt.anchoredPosition = Vector2.Lerp(
                    lbl.Rt.anchoredPosition,
                    clampedPos,
                    Time.unscaledDeltaTime * _smoothingSpeed);

                lbl.Rt.localRotation = Quaternion.identity;
                lbl.Rt.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// A sector is considered visible when its analytical world-space bounds intersect
        /// the viewport. The bounds are not render-dependent, so the result does not
        /// oscillate when the content root is moved.
        /// </summary>
        private bool SectorIntersectsViewport(SectorLabel label, float edgeW, float edgeH)
        {
            // A margin factor above 1 widens the window, letting a label show before its sector
            // enters the view: 1.2 with 130 accepts ±156.
            var hx = edgeW * _showMarginFactor;
            var hy = edgeH * _showMarginFactor;

            var min = label.BoundsMinWorldLocal;
            var max = label.BoundsMaxWorldLocal;

            // Equal corners come from a one-node sector or from the zero bounds of a sector
            // without nodes, and these always count as visible.
            if (min == max)
                return true;

            // All four corners are mapped because the world-to-overlay transform can rotate or
            // flip. The axis-aligned box around the results is then tested.
            _cornerBuffer[0] = new Vector2(min.x, min.y);
            _cornerBuffer[1] = new Vector2(min.x, max.y);
            _cornerBuffer[2] = new Vector2(max.x, min.y);
            _cornerBuffer[3] = new Vector2(max.x, max.y);

            var overlayMin = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            var overlayMax = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

            for (var i = 0; i < _cornerBuffer.Length; i++)
            {
                var p = WorldLocalToOverlay(_cornerBuffer[i]);
                overlayMin = new Vector2(Mathf.Min(overlayMin.x, p.x), Mathf.Min(overlayMin.y, p.y));
                overlayMax = new Vector2(Mathf.Max(overlayMax.x, p.x), Mathf.Max(overlayMax.y, p.y));
            }

            var xOverlap = overlayMax.x >= -hx && overlayMin.x <= hx;
            var yOverlap = overlayMax.y >= -hy && overlayMin.y <= hy;

            return xOverlap && yOverlap;
        }

        /// <summary>
        /// Goes through world space, so any translation, rotation or scale of either transform,
        /// such as pan and zoom, is applied.
        /// </summary>
        private Vector2 WorldLocalToOverlay(Vector2 worldLocal)
        {
            var world = _worldRt.TransformPoint(worldLocal);
            var local = _overlayRt.InverseTransformPoint(world);
            return new Vector2(local.x, local.y);
        }

        /// <summary>
        /// Ignores translation but keeps scale, so the length changes with zoom; LateUpdate
        /// normalizes the result.
        /// </summary>
        private Vector2 WorldLocalToOverlayDirection(Vector2 worldLocalDir)
        {
            var world = _worldRt.TransformVector(worldLocalDir);
            var local = _overlayRt.InverseTransformVector(world);
            return new Vector2(local.x, local.y);
        }

        /// <summary>
        /// Keeps the whole label rect inside the padded viewport. With a pivot of 0.5, a width of
        /// 160, halfW 150 and padding 20, x is held to the range -50..50.
        /// </summary>
        private static Vector2 ClampLabelInsideViewport(
            Vector2 p,
            RectTransform labelRt,
            float halfW,
            float halfH,
            float padding)
        {
            var w = labelRt.rect.width;
            var h = labelRt.rect.height;

            var minX = -halfW + padding + w * labelRt.pivot.x;
            var maxX = halfW - padding - w * (1f - labelRt.pivot.x);

            var minY = -halfH + padding + h * labelRt.pivot.y;
            var maxY = halfH - padding - h * (1f - labelRt.pivot.y);

            p.x = Mathf.Clamp(p.x, minX, maxX);
            p.y = Mathf.Clamp(p.y, minY, maxY);

            return p;
        }

        /// <summary>
        /// Returns half the largest node side among the sector's nodes, plus the padding. The
        /// dotted prefix means "fire" does not match "firestorm.x". If no node is found, 24 is
        /// used, and negative padding counts as 0.
        /// </summary>
        private static float ComputeSectorAnchorClearance(
            string sectorId,
            Dictionary<string, RectTransform> nodeRects,
            float padding)
        {
            var maxNodeSize = 0f;

            if (nodeRects != null)
            {
                var prefix = sectorId + ".";

                foreach (var kvp in nodeRects)
                {
                    if (kvp.Value == null)
                        continue;

                    if (!kvp.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var r = Mathf.Max(kvp.Value.rect.width, kvp.Value.rect.height) * 0.5f;
                    if (r > maxNodeSize)
                        maxNodeSize = r;
                }
            }

            if (maxNodeSize <= 0.01f)
                maxNodeSize = 24f;

            return maxNodeSize + Mathf.Max(0f, padding);
        }

        /// <summary>
        /// The world-local fields are fixed in Initialize, while Rt, Text and Cg are filled by
        /// BuildLabel.
        /// </summary>
        private sealed class SectorLabel
        {
            public string SectorId;
            public Color Accent;
            public RectTransform Rt;
            public Text Text;
            public CanvasGroup Cg;
            public float MidAngleDeg;
            public Vector2 DirWorldLocal;
            public Vector2 AnchorWorldLocal;
            public Vector2 BoundsMinWorldLocal;
            public Vector2 BoundsMaxWorldLocal;
        }
    }
}
