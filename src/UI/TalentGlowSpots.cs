/*
 * Two graphics draw soft discs from one shared texture that is built on first use. TalentGlowSpots
 * holds a fixed list of spots in one tint. TalentEmberGlows holds a list whose alpha is recomputed
 * every frame from each glow's own phase. Both emit one textured quad per disc through AddDisc,
 * and both skip the redraw when asked to replace an empty list with another empty one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Soft discs on a layer of their own, in a single steady tint.
    internal sealed class TalentGlowSpots : MaskableGraphic
    {
        private readonly List<(Vector2 centre, float radius)> _spots = new List<(Vector2, float)>();
        private Color _tint = Color.white;

        private static Texture2D _disc;
        public override Texture mainTexture { get { return Disc(); } }

        internal static Texture2D Disc()
        {
            // The texture is built once, on first request, and cached in a static field that both
            // graphics read through mainTexture.
            if (_disc != null) return _disc;
            // A Gaussian falloff, shifted and rescaled so it reaches zero at the disc's edge.
            const float FalloffDepth = 5f;
            const int Size = 128;
            // norm is e^-5, about 0.0067. Subtracting it and multiplying by inv maps the falloff
            // to 1 at r2 = 0 and to exactly 0 at r2 = 1, so the disc has no visible step at its
            // rim.
            float norm = Mathf.Exp(-FalloffDepth), inv = 1f / (1f - norm);
            Texture2D t = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "tt_halo_disc" };
            _disc = t;
            Color32[] px = new Color32[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    // Pixel centres are mapped onto -1..1, so the disc's edge meets the texture's
                    // edges. With Size 128, x = 0 gives u = -0.9921875.
                    float u = (x + 0.5f) / Size * 2f - 1f;
                    float v = (y + 0.5f) / Size * 2f - 1f;
                    float r2 = u * u + v * v;
                    float falloff = r2 >= 1f ? 0f : (Mathf.Exp(-FalloffDepth * r2) - norm) * inv;
                    // Texels are white with the falloff only in alpha, so the vertex colour alone
                    // sets the disc's tint.
                    px[y * Size + x] = new Color32(255, 255, 255, (byte)(falloff * 255f));
                }
            _disc.SetPixels32(px);
            _disc.Apply();
            return _disc;
        }

        // Replaces the spots and redraws, unless there were none before and none now.
        public void SetSpots(IReadOnlyList<(Vector2 centre, float radius)> spots, Color tint)
        {
            if (_spots.Count == 0 && (spots == null || spots.Count == 0)) return;
            _spots.Clear();
            if (spots != null) _spots.AddRange(spots);
            // The tint is only taken when the early return is passed, so a new tint sent with no
            // spots before and none now is ignored.
            _tint = tint;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // The tint is converted to Color32 once and shared by every spot.
            Color32 colour = _tint;
            foreach ((Vector2 centre, float r) in _spots) AddDisc(vh, centre, r, colour);
        }

        internal static void AddDisc(VertexHelper vh, Vector2 centre, float r, Color32 c)
        {
            // Indices start from the helper's current vertex count, so a disc can follow other
            // geometry in the same mesh. The corner UVs stretch the whole disc texture over a
            // square of side 2r.
            int v = vh.currentVertCount;
            vh.AddVert(centre + new Vector2(-r, -r), c, new Vector2(0f, 0f));
            vh.AddVert(centre + new Vector2(-r,  r), c, new Vector2(0f, 1f));
            vh.AddVert(centre + new Vector2( r,  r), c, new Vector2(1f, 1f));
            vh.AddVert(centre + new Vector2( r, -r), c, new Vector2(1f, 0f));
            vh.AddTriangle(v, v + 1, v + 2);
            vh.AddTriangle(v + 2, v + 3, v);
        }
    }

    // The keystone disc with a per-node pulse: each is stepped from its own hash phase, so they
    // drift apart and never beat in step.
    internal sealed class TalentEmberGlows : MaskableGraphic
    {
        private readonly List<(Vector2 centre, float radius, float phase)> _glows =
            new List<(Vector2, float, float)>();
        private float _speed, _intensity;

        public override Texture mainTexture { get { return TalentGlowSpots.Disc(); } }

        // Set once at build time.
        public void Init(float speed, float intensity)
        {
            _speed = speed;
            _intensity = intensity;
        }

        public void SetGlows(IReadOnlyList<(Vector2 centre, float radius, float phase)> glows)
        {
            if (_glows.Count == 0 && (glows == null || glows.Count == 0)) return;
            _glows.Clear();
            if (glows != null) _glows.AddRange(glows);
            SetVerticesDirty();
        }

        /// <summary>
        /// While any glow exists, the mesh is marked dirty every frame so OnPopulateMesh reruns
        /// with a new time. With none, nothing is rebuilt.
        /// </summary>
        private void Update()
        {
            if (_glows.Count > 0) SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Color baseColour = color;
            // Unscaled time keeps the pulse running when Time.timeScale is zero.
            float now = Time.unscaledTime;
            foreach ((Vector2 centre, float r, float phase) in _glows)
            {
                // The graphic's own colour gives the rgb. Its alpha is multiplied by the glow's
                // glimmer value and clamped to 0..1.
                float alpha = Mathf.Clamp01(baseColour.a * TreeFx.Glimmer(now, _speed, _intensity, phase));
                TalentGlowSpots.AddDisc(vh, centre, r, new Color(baseColour.r, baseColour.g, baseColour.b, alpha));
            }
        }
    }
}
