using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>The look of one edge: its core colour, its side colour, whether it breaks into dashes,
    /// whether it is drawn faded, and its draw layer.</summary>
    internal readonly struct EdgeStyle
    {
        public readonly Color Core;
        public readonly Color Side;
        public readonly bool Dashed;
        public readonly bool Quiet;
        public readonly int Layer;

        public EdgeStyle(Color core, Color side, bool dashed, bool quiet, int layer)
        {
            Core = core;
            Side = side;
            Dashed = dashed;
            Quiet = quiet;
            Layer = layer;
        }
    }

    /// <summary>The parameters the edges are drawn with for one mesh build: the band offsets, the alpha
    /// of quiet edges, and the dash length and gap.</summary>
    internal readonly struct EdgePen
    {
        /// <summary>The band offsets, as computed by <see cref="EdgeProfile.Offsets"/>.</summary>
        public readonly float[] Offsets;
        public readonly float QuietAlpha;
        public readonly float Dash;
        public readonly float Gap;

        public EdgePen(float[] offsets, float quietAlpha, float dash, float gap)
        {
            Offsets = offsets;
            QuietAlpha = quietAlpha;
            Dash = dash;
            Gap = gap;
        }
    }

    /// <summary>A mesh graphic for the tree's edges, sized in device pixels.</summary>
    internal abstract class EdgeGraphic : MaskableGraphic
    {
        private TalentUiLayout _layout;

        internal abstract bool HasContent { get; }

        /// <summary>The device's pixels per canvas unit at which the mesh was last built.</summary>
        internal float BuiltPixelsPerUnit { get; private set; }

        public void Init(TalentUiLayout layout)
        {
            _layout = layout;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (_layout == null || !HasContent)
                return;
            float pixelsPerUnit = PixelsPerUnit();
            // The scale this mesh was built at, so it can be compared with the current
            // PixelsPerUnit.
            BuiltPixelsPerUnit = pixelsPerUnit;
            // The core thickness and the dash length never drop below their minimum device-pixel sizes.
            float inner = Mathf.Max(_layout.EdgeInnerThickness, _layout.EdgeCoreMinPixels / pixelsPerUnit);
            float dash = Mathf.Max(_layout.EdgeDashLength, _layout.EdgeDashMinPixels / pixelsPerUnit);
            // The fade is given the nominal core width in pixels, before the minimum is applied.
            Populate(vh, new EdgePen(
                EdgeProfile.Offsets(inner, _layout.EdgeFeatherPixels / pixelsPerUnit),
                EdgeProfile.Fade(_layout.EdgeInnerThickness * pixelsPerUnit, _layout.EdgeCoreMinPixels, _layout.EdgeOverviewMinAlpha),
                dash,
                dash * _layout.EdgeDashGapRatio));
        }

        protected abstract void Populate(VertexHelper vh, EdgePen pen);

        internal float PixelsPerUnit()
        {
            Canvas canvas = this.canvas;
            // Screen-space overlay canvases map to the screen without a camera. Other render modes
            // use the canvas camera.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera
                : null;
            RectTransform rt = rectTransform;
            Vector2 a = RectTransformUtility.WorldToScreenPoint(camera, rt.TransformPoint(Vector3.zero));
            Vector2 b = RectTransformUtility.WorldToScreenPoint(camera, rt.TransformPoint(new Vector3(1000f, 0f, 0f)));
            // Measures 1000 local units along x to reduce rounding, and uses the magnitude so
            // rotation does not matter. The 0.02 fallback for a zero scale keeps the divisions in
            // OnPopulateMesh finite.
            float pixels = (b - a).magnitude / 1000f;
            return pixels > 1e-6f ? pixels : 0.02f;
        }
    }
}
