/*
 * Places one floating name banner per sector on an overlay above the tree's viewport, just beyond
 * the sector's outermost node along the sector's mid-angle. Initialize groups node positions by
 * the sector id in front of the first dot, works out each sector's reach and bounding box, and
 * builds the label objects. Each LateUpdate then maps the anchors into overlay space, clamps them
 * inside the content area, fades labels by how far the clamp moved them, hides labels whose sector
 * is off-screen or that overlap a less-moved label, and slides them to their targets. FitZoom
 * reports a zoom at which every label still fits, and Cleanup destroys what Initialize built.
 */
using System;
using System.Collections.Generic;
using Core;
using M2Core.Assets;
using M2Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The high execution order runs LateUpdate after scripts with lower order, so any pan or zoom
    /// they apply to the world rect in the same frame is seen before the labels are placed.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    internal sealed class SectorLabelTracker : MonoBehaviour
    {
        /// <summary>
        /// Holds the world-local geometry fixed by Initialize and the overlay-space target, push,
        /// visibility and show flag recomputed every LateUpdate.
        /// </summary>
        private sealed class SectorLabel
        {
            public string SectorId;
            public Color Accent;
            public RectTransform Rt;
            public TextMeshProUGUI Text;
            public RectTransform Braid;
            public CanvasGroup Cg;
            public float MidAngleDeg;
            public Vector2 DirWorldLocal;
            /// <summary>
            /// Lies at the sector's reach plus node clearance along DirWorldLocal, in the world
            /// rect's local units.
            /// </summary>
            public Vector2 AnchorWorldLocal;
            /// <summary>
            /// Axis-aligned box of the sector's node positions; both corners stay zero for a sector
            /// with no nodes, which SectorIntersectsViewport then treats as always on screen.
            /// </summary>
            public Vector2 BoundsMinWorldLocal;
            public Vector2 BoundsMaxWorldLocal;
            public Vector2 Size;
            /// <summary>
            /// Overlay-space centre the label moves toward, after clamping into the content area.
            /// </summary>
            public Vector2 Target;
            /// <summary>
            /// Overlay distance from the unclamped position to Target; a larger push fades the
            /// label more and makes it lose overlap contests.
            /// </summary>
            public float Pushed;
            /// <summary>
            /// Runs from 1 at or below the full-push distance down to 0 at the gone distance.
            /// </summary>
            public float Visibility;
            public bool Show;
        }

        /// <summary>
        /// Ascending push, so the least-moved labels are placed first and keep their space in the
        /// overlap pass.
        /// </summary>
        private static readonly Comparison<SectorLabel> ByPush = (x, y) => x.Pushed.CompareTo(y.Pushed);

        private readonly List<SectorLabel> _labels = new List<SectorLabel>();
        /// <summary>
        /// Reused every frame to hold the shown labels in push order.
        /// </summary>
        private readonly List<SectorLabel> _order = new List<SectorLabel>();
        /// <summary>
        /// Scratch for the four bounding-box corners tested in SectorIntersectsViewport.
        /// </summary>
        private readonly Vector2[] _cornerBuffer = new Vector2[4];

        private RectTransform _worldRt;
        private RectTransform _viewportRt;
        /// <summary>
        /// Created by EnsureOverlay as a sibling of the viewport; every label is its child.
        /// </summary>
        private RectTransform _overlayRt;
        private TalentUiLayout _layout;
        private TalentUiTheme _theme;

        private const string BannerFont = "Valheim-Norsebold";
        private const string BannerFontMaterial = "Valheim-Norsebold - Outline";
        private const string BannerBraid = "BraidLineHorisontalMedium";

        /// <summary>
        /// Copies of layout values taken at Initialize; later changes to the layout are not seen
        /// until Initialize runs again.
        /// </summary>
        private float _labelOffset;
        private float _edgePadding;
        private float _showMarginFactor;
        private float _fadeInSeconds;
        private float _fadeOutSeconds;
        private float _fullPushPixels;
        private float _gonePushPixels;
        private float _otherGonePushPixels;
        private float _focusMinRadius;
        private float _smoothingSpeed;
        private float _anchorClearancePadding;
        /// <summary>
        /// Read by ClampLabelInsideContent as x left, y bottom, z right and w top insets.
        /// </summary>
        private Vector4 _contentInsets;
        /// <summary>
        /// A point in overlay space whose direction from the world origin picks the focused sector.
        /// </summary>
        private Vector2 _contentCentre;

        /// <summary>
        /// Set by OnEnable and cleared at the end of the next LateUpdate.
        /// </summary>
        private bool _snap;

        public void Initialize(
            RectTransform worldRt,
            RectTransform viewportRt,
            System.Collections.Generic.Dictionary<string, float> sectorMidAngles,
            System.Collections.Generic.Dictionary<string, Vector2> nodePositions,
            IReadOnlyDictionary<string, RectTransform> nodeRects,
            TalentUiLayout layout,
            TalentUiTheme theme)
        {
            _worldRt = worldRt;
            _viewportRt = viewportRt;
            // Null layout or theme throws at once. A null world or viewport rect returns before
            // Cleanup, so labels from an earlier call stay in place.
            _layout = layout ?? throw new ArgumentNullException(nameof(layout));
            _theme = theme ?? throw new ArgumentNullException(nameof(theme));
            if (_worldRt == null || _viewportRt == null)
                return;

            _labelOffset = layout.SectorLabelOffset;
            _edgePadding = layout.SectorLabelViewportEdgePadding;
            _showMarginFactor = layout.SectorLabelShowMarginFactor;
            _fadeInSeconds = layout.SectorLabelFadeInSeconds;
            _fadeOutSeconds = layout.SectorLabelFadeOutSeconds;
            _fullPushPixels = layout.SectorLabelFullPushPixels;
            _gonePushPixels = layout.SectorLabelGonePushPixels;
            _otherGonePushPixels = layout.SectorLabelOtherGonePushPixels;
            _focusMinRadius = layout.SectorLabelFocusMinRadius;
            _smoothingSpeed = layout.SectorLabelSmoothingSpeed;
            _anchorClearancePadding = layout.SectorLabelAnchorClearancePadding;
            _contentInsets = layout.TreeContentInsets;
            _contentCentre = layout.TreeContentCentre;

            // Destroys the previous labels and overlay first and clears _overlayRt, so
            // EnsureOverlay always makes a fresh overlay on a repeated call.
            Cleanup();
            EnsureOverlay();

            // Case-insensitive keys, so "Fire.a" and "fire.b" count toward the same sector, and
            // the later lookups by sector key ignore case too.
            var extentsById = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            var boundsMinById = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);
            var boundsMaxById = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, Vector2> nodePosition in nodePositions)
            {
                string nodeId = nodePosition.Key;
                // Ids with no dot are not counted for any sector; for "a.b.c" the sector is "a".
                int split = nodeId.IndexOf('.');
                if (split < 0)
                    continue;

                string sectorId = nodeId.Substring(0, split);
                Vector2 position = nodePosition.Value;
                // Distance from the world origin; a sector's reach is its farthest node, because a
                // node replaces the stored value only when it lies farther out.
                float distance = position.magnitude;
                if (!extentsById.TryGetValue(sectorId, out float maxDistance) || distance > maxDistance)
                    extentsById[sectorId] = distance;

                // The first node seen for a sector sets both corners; later nodes widen them.
                if (!boundsMinById.ContainsKey(sectorId))
                {
                    boundsMinById[sectorId] = position;
                    boundsMaxById[sectorId] = position;
                }
                else
                {
                    Vector2 min = boundsMinById[sectorId];
                    Vector2 max = boundsMaxById[sectorId];
                    boundsMinById[sectorId] = new Vector2(Mathf.Min(min.x, position.x), Mathf.Min(min.y, position.y));
                    boundsMaxById[sectorId] = new Vector2(Mathf.Max(max.x, position.x), Mathf.Max(max.y, position.y));
                }
            }

            foreach (KeyValuePair<string, float> sector in sectorMidAngles)
            {
                string sectorId = sector.Key;
                float midAngle = sector.Value;
                // A sector that SectorRegistry does not know gets no label.
                SectorDefinition definition = SectorRegistry.Get(sectorId);
                if (definition == null)
                    continue;

                string displayName = !string.IsNullOrWhiteSpace(definition.DisplayName)
                    ? definition.DisplayName
                    : definition.Id;

                // A sector with no counted nodes sits at the layout's fallback radius.
                float extent = extentsById.TryGetValue(sectorId, out float found)
                    ? found
                    : _layout.SectorLabelFallbackRadius;

                // Pushes the anchor past the outermost node's edge. For a reach of 300, a widest
                // node of 64 by 48 and padding 8, the clearance is 32 + 8, so the radius is 340.
                float clearance = ComputeSectorAnchorClearance(sectorId, nodeRects, _anchorClearancePadding);
                float radius = extent + clearance;
                float angleRad = midAngle * Mathf.Deg2Rad;
                // The mid-angle is in degrees, counter-clockwise from +x, so 90 gives the
                // direction (0, 1).
                Vector2 dir = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
                Vector2 anchor = dir * radius;
                Vector2 sectorBoundsMin = boundsMinById.TryGetValue(sectorId, out Vector2 boundsMin) ? boundsMin : Vector2.zero;
                Vector2 sectorBoundsMax = boundsMaxById.TryGetValue(sectorId, out Vector2 boundsMax) ? boundsMax : Vector2.zero;

                var label = new SectorLabel
                {
                    SectorId = sectorId,
                    Accent = definition.Accent,
                    MidAngleDeg = midAngle,
                    DirWorldLocal = dir,
                    AnchorWorldLocal = anchor,
                    BoundsMinWorldLocal = sectorBoundsMin,
                    BoundsMaxWorldLocal = sectorBoundsMax
                };
                // Parents the label to _overlayRt, which EnsureOverlay has just created.
                BuildLabel(label, displayName);
                _labels.Add(label);
            }
        }

        /// <summary>Re-reads each sector's display name from the registry and re-measures its label.</summary>
        public void RefreshLabelText()
        {
            foreach (SectorLabel label in _labels)
            {
                if (label?.Text == null)
                    continue;
                SectorDefinition definition = SectorRegistry.Get(label.SectorId);
                string name = definition != null && !string.IsNullOrWhiteSpace(definition.DisplayName)
                    ? definition.DisplayName
                    : label.SectorId;
                // Measure runs again because the label's size feeds Margin, the clamp and the
                // overlap test.
                label.Text.text = name.ToUpperInvariant();
                Measure(label);
            }
        }

        /// <summary>The largest world zoom at which every sector label still fits inside the given area.
        /// Infinity when no label limits it.</summary>
        public float FitZoom(float areaW, float areaH)
        {
            // Each label needs |dir|·(radius·zoom + margin) + half its size ≤ half the padded area
            // on each axis. Solved for zoom: area 1000 wide with padding 20 gives halfW 480; a
            // label 200 wide on dir (1, 0) with offset 10 has margin 110; radius 400 gives ((480 −
            // 100) − 110) / 400 = 0.675.
            float limit = float.PositiveInfinity;
            float halfW = areaW * 0.5f - _edgePadding;
            float halfH = areaH * 0.5f - _edgePadding;
            foreach (SectorLabel label in _labels)
            {
                if (label?.Rt == null)
                    continue;
                Vector2 dir = label.DirWorldLocal;
                float radius = label.AnchorWorldLocal.magnitude;
                // A label at the origin does not move with zoom, so it sets no limit.
                if (radius <= 0f)
                    continue;
                float pad = Margin(label, dir);
                // An axis where the direction is nearly zero is skipped, since dividing by it
                // would give a huge value.
                if (Mathf.Abs(dir.x) > 0.001f)
                    limit = Mathf.Min(limit, ((halfW - label.Size.x * 0.5f) / Mathf.Abs(dir.x) - pad) / radius);
                if (Mathf.Abs(dir.y) > 0.001f)
                    limit = Mathf.Min(limit, ((halfH - label.Size.y * 0.5f) / Mathf.Abs(dir.y) - pad) / radius);
            }

            // Can be zero or negative when a label is too large for the area at any zoom.
            return limit;
        }

        /// <summary>
        /// Adds the label's half size, projected on the direction, to the offset, so the label's
        /// near edge sits about _labelOffset past the anchor. For dir (0.6, 0.8), size 200 by 60
        /// and offset 10: 10 + 60 + 24 = 94.
        /// </summary>
        private float Margin(SectorLabel label, Vector2 dir) =>
            _labelOffset + Mathf.Abs(dir.x) * label.Size.x * 0.5f + Mathf.Abs(dir.y) * label.Size.y * 0.5f;

        /// <summary>Destroys the labels and their overlay.</summary>
        public void Cleanup()
        {
            foreach (SectorLabel label in _labels)
                if (label?.Rt != null)
                    Destroy(label.Rt.gameObject);
            _labels.Clear();
            // Destroying the overlay also takes any label objects still parented to it.
            if (_overlayRt != null)
            {
                Destroy(_overlayRt.gameObject);
                _overlayRt = null;
            }
        }

        private void OnDestroy() => Cleanup();

        /// <summary>Snaps the labels to their targets on the next frame instead of sliding them in.</summary>
        private void OnEnable() => _snap = true;

        /// <summary>
        /// Copies the viewport's anchors, pivot and offsets so the overlay covers the same rect,
        /// and makes it the last sibling so it draws after the viewport.
        /// </summary>
        private void EnsureOverlay()
        {
            if (_overlayRt != null) return;
            if (_viewportRt == null) return;

            var go = new GameObject("SectorLabelsOverlay", typeof(RectTransform));
            go.transform.SetParent(_viewportRt.parent, false);
            _overlayRt = (RectTransform)go.transform;
            _overlayRt.anchorMin = _viewportRt.anchorMin;
            _overlayRt.anchorMax = _viewportRt.anchorMax;
            _overlayRt.pivot = _viewportRt.pivot;
            _overlayRt.offsetMin = _viewportRt.offsetMin;
            _overlayRt.offsetMax = _viewportRt.offsetMax;
            _overlayRt.SetAsLastSibling();
        }

        private void BuildLabel(SectorLabel label, string name)
        {
            TalentUiLayout layout = _layout;
            TalentUiTheme theme = _theme;

            var go = new GameObject("SectorLabel_" + label.SectorId, typeof(RectTransform));
            go.transform.SetParent(_overlayRt, false);
            var rt = (RectTransform)go.transform;
            // Centred anchors and pivot make anchoredPosition the label's centre, measured from
            // the overlay's centre, which is what Target and the clamp compute.
            rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);

            var cg = go.AddComponent<CanvasGroup>();
            cg.blocksRaycasts = false;
            cg.interactable = false;
            // Starts invisible so the first LateUpdate fades it in; the group blocks no raycasts,
            // so clicks reach the tree below.
            cg.alpha = 0f;

            RectTransform textRt = UiFactory.CreateRect("Name", rt);
            // Text hangs from the label's top edge; the braid below is anchored to the bottom
            // edge.
            textRt.pivot = textRt.anchorMax = textRt.anchorMin = new Vector2(0.5f, 1f);
            var text = textRt.gameObject.AddComponent<TextMeshProUGUI>();
            text.isOrthographic = true;
            // Font and material are only set when the lookup finds them; otherwise the text keeps
            // its defaults.
            var bannerFont = AssetLookup.Find<TMP_FontAsset>(BannerFont);
            if (bannerFont != null)
                text.font = bannerFont;
            var bannerMaterial = AssetLookup.Find<Material>(BannerFontMaterial);
            if (bannerMaterial != null)
                text.fontSharedMaterial = bannerMaterial;
            text.fontSize = layout.SectorLabelFontSize;
            text.color = theme.SectorLabelColor(label.Accent);
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.raycastTarget = false;
            text.text = name.ToUpperInvariant();

            RectTransform braidRt = UiFactory.CreateRect("Braid", rt);
            braidRt.pivot = new Vector2(0.5f, 0.5f);
            braidRt.anchorMin = braidRt.anchorMax = new Vector2(0.5f, 0f);
            // The braid is flipped vertically, and its shadow's y offset is negated to go with
            // that flip.
            braidRt.localScale = new Vector3(1f, -1f, 1f);
            var braidImg = braidRt.gameObject.AddComponent<Image>();
            braidImg.sprite = UiSprites.Get(BannerBraid);
            braidImg.color = theme.SectorLabelBraid;
            braidImg.raycastTarget = false;
            Shadow braidShadow = braidRt.gameObject.AddComponent<Shadow>();
            braidShadow.effectColor = theme.SectorLabelBraidShade;
            Vector2 shadow = layout.SectorLabelBraidShadeDistance;
            braidShadow.effectDistance = new Vector2(shadow.x, -shadow.y);

            label.Rt = rt;
            label.Text = text;
            label.Braid = braidRt;
            label.Cg = cg;

            Measure(label);
        }

        private void Measure(SectorLabel label)
        {
            TalentUiLayout layout = _layout;
            // Preferred size of the current string at the current font settings. Text 180 by 40,
            // width factor 1.2, braid height 12 and gap 4 give a braid of 216 by 12 and a label of
            // 216 by 56.
            Vector2 textSize = label.Text.GetPreferredValues(label.Text.text);
            label.Text.rectTransform.sizeDelta = textSize;
            // The braid is as wide as the text times a factor, at a fixed height, at the
            // bottom of the label. The container hugs the union of the two.
            var braidSize = new Vector2(
                textSize.x * layout.SectorLabelBraidWidthFactor,
                layout.SectorLabelBraidHeight);
            label.Braid.sizeDelta = braidSize;
            // Lifts the braid by half its height so its bottom edge sits on the label's bottom
            // edge.
            label.Braid.anchoredPosition = new Vector2(0f, braidSize.y * 0.5f);
            label.Size = new Vector2(
                Mathf.Max(textSize.x, braidSize.x),
                textSize.y + layout.SectorLabelBraidGap + braidSize.y);
            label.Rt.sizeDelta = label.Size;
        }

        private void LateUpdate()
        {
            if (_worldRt == null || _overlayRt == null)
                return;
            // Sizes come from the overlay, whose coordinates run from −half to +half around its
            // centre.
            float viewportWidth = _overlayRt.rect.width;
            float viewportHeight = _overlayRt.rect.height;
            if (viewportWidth <= 0f || viewportHeight <= 0f)
                return;

            float halfW = viewportWidth * 0.5f;
            float halfH = viewportHeight * 0.5f;
            // Never below 10 units, even when the padding is larger than half the viewport.
            float edgeW = Mathf.Max(10f, halfW - _edgePadding);
            float edgeH = Mathf.Max(10f, halfH - _edgePadding);
            // The focused sector's label may be pushed further before it disappears than the
            // others.
            SectorLabel focused = FocusedSector();

            foreach (SectorLabel label in _labels)
            {
                if (label?.Rt == null)
                    continue;
                Vector2 anchor = WorldLocalToOverlay(label.AnchorWorldLocal);
                Vector2 rawDir = WorldLocalToOverlayDirection(label.DirWorldLocal);
                // Falls back to the mid-angle when the transform shrinks the direction to almost
                // nothing.
                if (rawDir.sqrMagnitude < 0.0001f)
                {
                    float ang = label.MidAngleDeg * Mathf.Deg2Rad;
                    rawDir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                }
                rawDir.Normalize();
                Vector2 ideal = anchor + rawDir * Margin(label, rawDir);
                label.Target = ClampLabelInsideContent(ideal, label.Size, halfW, halfH);
                label.Pushed = (ideal - label.Target).magnitude;

                float gone = ReferenceEquals(label, focused) ? _gonePushPixels : _otherGonePushPixels;
                // With a full-push distance of 40, a gone distance of 200 and a push of 120: 1 −
                // 80 / 160 = 0.5. The divisor is at least 1, so equal thresholds do not divide by
                // zero.
                label.Visibility = 1f - Mathf.Clamp01((label.Pushed - _fullPushPixels)
                    / Mathf.Max(gone - _fullPushPixels, 1f));
                label.Show = label.Visibility > 0f && SectorIntersectsViewport(label, edgeW, edgeH);
            }

            // Only labels still shown take part in the overlap pass.
            _order.Clear();
            foreach (SectorLabel label in _labels)
                if (label?.Rt != null && label.Show)
                    _order.Add(label);
            _order.Sort(ByPush);

            // Each label is tested against every earlier one that is still shown, using their
            // centres and half sizes. On an overlap the later, more-pushed label is hidden, and a
            // hidden label blocks nothing.
            for (int i = 0; i < _order.Count; i++)
            {
                SectorLabel label = _order[i];
                for (int j = 0; j < i; j++)
                {
                    SectorLabel other = _order[j];
                    if (!other.Show)
                        continue;
                    Vector2 delta = label.Target - other.Target;
                    float overlapX = (label.Size.x + other.Size.x) * 0.5f;
                    float overlapY = (label.Size.y + other.Size.y) * 0.5f;
                    if (Mathf.Abs(delta.x) < overlapX && Mathf.Abs(delta.y) < overlapY)
                    {
                        label.Show = false;
                        break;
                    }
                }
            }

            // Alpha moves at one full unit per fade duration in unscaled time. With a fade-in of
            // 0.25 s and a 0.016 s frame, a step is 0.064, so 0 to 1 takes about 16 frames.
            foreach (SectorLabel label in _labels)
            {
                if (label?.Rt == null)
                    continue;
                float targetAlpha = label.Show ? label.Visibility : 0f;
                float fade = label.Cg.alpha;
                if (fade != targetAlpha)
                {
                    float dt = Time.unscaledDeltaTime
                        / Mathf.Max(targetAlpha > fade ? _fadeInSeconds : _fadeOutSeconds, 0.01f);
                    label.Cg.alpha = Mathf.MoveTowards(fade, targetAlpha, dt);
                }

                // Snaps on the first frame after enabling. Otherwise it eases while more than 0.5
                // units away (squared 0.25), then lands exactly on the target.
                Vector2 current = label.Rt.anchoredPosition;
                if (_snap)
                    label.Rt.anchoredPosition = label.Target;
                else if ((current - label.Target).sqrMagnitude > 0.25f)
                    label.Rt.anchoredPosition = Vector2.Lerp(
                        current, label.Target, Time.unscaledDeltaTime * _smoothingSpeed);
                else if (current != label.Target)
                    label.Rt.anchoredPosition = label.Target;
            }
            _snap = false;
        }

        /// <summary>The sector whose mid-angle lies nearest the direction from the world origin to the
        /// content centre, or null while the content centre is within the focus dead-zone radius.</summary>
        private SectorLabel FocusedSector()
        {
            // Maps the content centre from overlay space into the world rect's local space, so it
            // can be compared with the sectors' mid-angles.
            var overlayCentre = (Vector3)_contentCentre;
            Vector2 origin = _worldRt.InverseTransformPoint(_overlayRt.TransformPoint(overlayCentre));
            if (origin.magnitude < _focusMinRadius)
                return null;
            float originAngle = Mathf.Atan2(origin.y, origin.x) * Mathf.Rad2Deg;
            SectorLabel nearest = null;
            float nearestGap = float.MaxValue;
            foreach (SectorLabel label in _labels)
            {
                if (label?.Rt == null)
                    continue;
                // DeltaAngle handles the wrap at 360, so 350 and 10 are 20 degrees apart.
                float gap = Mathf.Abs(Mathf.DeltaAngle(originAngle, label.MidAngleDeg));
                if (gap < nearestGap)
                {
                    nearestGap = gap;
                    nearest = label;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Maps the four corners of the sector's box into overlay space and tests their bounding
        /// box against the viewport half-extents times the show margin factor; a factor of 1.2
        /// still counts boxes up to 20% past the edge.
        /// </summary>
        private bool SectorIntersectsViewport(SectorLabel label, float edgeW, float edgeH)
        {
            float marginW = edgeW * _showMarginFactor;
            float marginH = edgeH * _showMarginFactor;
            Vector2 min = label.BoundsMinWorldLocal;
            Vector2 max = label.BoundsMaxWorldLocal;
            // Covers a sector with at most one node position, and a sector with no nodes, whose
            // corners stay zero.
            if (min == max)
                return true;

            _cornerBuffer[0] = new Vector2(min.x, min.y);
            _cornerBuffer[1] = new Vector2(min.x, max.y);
            _cornerBuffer[2] = new Vector2(max.x, min.y);
            _cornerBuffer[3] = new Vector2(max.x, max.y);

            Vector2 minOverlay = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 maxOverlay = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < _cornerBuffer.Length; i++)
            {
                Vector2 p = WorldLocalToOverlay(_cornerBuffer[i]);
                minOverlay.x = Mathf.Min(minOverlay.x, p.x);
                minOverlay.y = Mathf.Min(minOverlay.y, p.y);
                maxOverlay.x = Mathf.Max(maxOverlay.x, p.x);
                maxOverlay.y = Mathf.Max(maxOverlay.y, p.y);
            }

            bool overlapsX = maxOverlay.x >= -marginW && minOverlay.x <= marginW;
            bool overlapsY = maxOverlay.y >= -marginH && minOverlay.y <= marginH;
            return overlapsX && overlapsY;
        }

        private Vector2 WorldLocalToOverlay(Vector2 worldLocal)
        {
            Vector3 world = _worldRt.TransformPoint(worldLocal);
            return _overlayRt.InverseTransformPoint(world);
        }

        /// <summary>
        /// TransformVector applies scale and rotation but no translation, so a direction stays a
        /// direction.
        /// </summary>
        private Vector2 WorldLocalToOverlayDirection(Vector2 worldLocalDir)
        {
            Vector3 world = _worldRt.TransformVector(worldLocalDir);
            Vector3 local = _overlayRt.InverseTransformVector(world);
            return new Vector2(local.x, local.y);
        }

        /// <summary>
        /// Keeps the whole label inside the overlay minus the content insets and the edge padding
        /// on every side.
        /// </summary>
        private Vector2 ClampLabelInsideContent(Vector2 p, Vector2 size, float halfW, float halfH)
        {
            Vector4 insets = _contentInsets;
            float pad = _edgePadding;
            float minX = -halfW + insets.x + pad + size.x * 0.5f;
            float maxX = halfW - insets.z - pad - size.x * 0.5f;
            float minY = -halfH + insets.y + pad + size.y * 0.5f;
            float maxY = halfH - insets.w - pad - size.y * 0.5f;
            p.x = Mathf.Clamp(p.x, minX, maxX);
            p.y = Mathf.Clamp(p.y, minY, maxY);
            return p;
        }

        /// <summary>
        /// Gives half the longer side of the sector's largest node rect, or 24 when none is found,
        /// plus the padding, with negative padding counted as zero.
        /// </summary>
        private static float ComputeSectorAnchorClearance(string sectorId, IReadOnlyDictionary<string, RectTransform> nodeRects, float padding)
        {
            float widest = 0f;
            if (nodeRects != null)
            {
                // Matches node ids that start with the sector id and a dot, ignoring case.
                string prefix = sectorId + ".";
                foreach (KeyValuePair<string, RectTransform> pair in nodeRects)
                {
                    if (pair.Value == null)
                        continue;
                    if (!pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        continue;
                    float half = Mathf.Max(pair.Value.rect.width, pair.Value.rect.height) * 0.5f;
                    if (half > widest)
                        widest = half;
                }
            }
            if (widest <= 0.01f)
                widest = 24f;
            return widest + Mathf.Max(0f, padding);
        }
    }
}
