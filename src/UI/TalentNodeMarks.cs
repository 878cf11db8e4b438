/*
 * Draws up to two ring outlines per node. TalentNodeMarks finds a node's rect by id and turns an
 * inner and an outer colour into two entries of one TalentMarkOutlines layer. The entries are
 * keyed by the id and by the id plus a suffix, and a null colour removes that ring.
 * TalentMarkOutlines keeps its outlines in a dictionary and marks the mesh dirty only when an
 * entry is added, changed or removed. It draws each outline as a quad over a shared band texture.
 * Until Build has run, SetMark returns without doing anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Ring outlines around nodes: an inner and an outer one, each in its own colour or absent.
    internal sealed class TalentNodeMarks : INodeMarks
    {
        private readonly TalentUiLayout _layout;
        private TalentMarkOutlines _outlines;
        private IReadOnlyDictionary<string, RectTransform> _rects;

        /// <summary>
        /// The suffix keeps the outer ring's key apart from the inner one's, so both can share one
        /// dictionary.
        /// </summary>
        private const string OuterSuffix = "|outer";

        public TalentNodeMarks(TalentUiLayout layout)
        {
            _layout = layout ?? throw new ArgumentNullException(nameof(layout));
        }

        public void Build(RectTransform root, IReadOnlyDictionary<string, RectTransform> nodes)
        {
            _rects = nodes;
            _outlines = UiFactory.CreateLayer<TalentMarkOutlines>("Marks", root);
        }

        public void SetMark(string id, Color? inner, Color? outer)
        {
            if (_outlines == null || _rects == null || !_rects.TryGetValue(id, out RectTransform rt) || rt == null)
                return;
            // The radius comes from the larger side of the node's rect. An 80 by 60 node gives
            // half = 40, which is then scaled by each ring's factor.
            float half = Mathf.Max(rt.sizeDelta.x, rt.sizeDelta.y) * 0.5f;
            _outlines.Set(id, rt.anchoredPosition, half * _layout.MarkOutlineRadiusFactor, inner);
            _outlines.Set(id + OuterSuffix, rt.anchoredPosition, half * _layout.MarkOuterOutlineRadiusFactor, outer);
        }
    }

    // The outlines drawn around the rings. The texture is a narrow band just inside the edge of
    // the quad, which turns a square quad into a thin circular border.
    internal sealed class TalentMarkOutlines : MaskableGraphic
    {
        /// <summary>
        /// Both radii are fractions of the quad's half size, where 1 is the quad's edge.
        /// </summary>
        private const float BandInner = 0.905f;
        private const float BandOuter = 0.99f;

        private struct Outline
        {
            public Vector2 Centre;
            public float Radius;
            public Color32 Colour;

            public bool Same(Outline o) =>
                Centre == o.Centre && Radius == o.Radius && Colour.r == o.Colour.r
                && Colour.g == o.Colour.g && Colour.b == o.Colour.b && Colour.a == o.Colour.a;
        }

        private readonly Dictionary<string, Outline> _outlines =
            new Dictionary<string, Outline>(StringComparer.Ordinal);

        private static Texture2D _texture;
        public override Texture mainTexture { get { return BandTexture(); } }

        // Removing one that is not there must not rebuild the mesh.
        public void Set(string key, Vector2 centre, float radius, Color? colour)
        {
            if (colour == null)
            {
                if (_outlines.Remove(key)) SetVerticesDirty();
                return;
            }
            var next = new Outline { Centre = centre, Radius = radius, Colour = colour.Value };
            // Setting the same centre, radius and colour again returns before SetVerticesDirty, so
            // repeated calls cost no rebuild.
            if (_outlines.TryGetValue(key, out Outline old) && old.Same(next)) return;
            _outlines[key] = next;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (Outline o in _outlines.Values) TalentGlowSpots.AddDisc(vh, o.Centre, o.Radius, o.Colour);
        }

        private static Texture2D BandTexture()
        {
            if (_texture != null) return _texture;
            const int size = 256;
            float inner = BandInner;
            float outer = BandOuter;
            // Across 256 texels, one texel spans 2/256 of the -1..1 range, so this width softens
            // each edge over about 1.5 texels.
            float width = 3f / size;
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, true)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, name = "tt_mark_outline" };
            _texture = t;
            Color32[] px = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float u = (x + 0.5f) / size * 2f - 1f;
                    float v = (y + 0.5f) / size * 2f - 1f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    // Alpha is the product of a ramp rising through BandInner and a ramp falling
                    // through BandOuter, and each ramp is 0.5 exactly at its radius. At r = 0.905
                    // the first factor is 0.5 and the second clamps to 1, giving alpha 0.5.
                    float a = Mathf.Clamp01((r - inner) / width + 0.5f) * Mathf.Clamp01((outer - r) / width + 0.5f);
                    px[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            _texture.SetPixels32(px);
            // Made once with mips, so a thin band stays stable when drawn small.
            _texture.Apply(true, true);
            return _texture;
        }
    }
}
