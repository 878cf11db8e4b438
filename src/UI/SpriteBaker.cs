using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Bakes the clipped copies of the node icons (<see cref="Clipped"/>), cached by (icon, mask, zoom).
    /// </summary>
    internal static class SpriteBaker
    {
        /// <summary>
        /// Baked icon resolution; each baked sprite is one 128x128 RGBA texture, cached for the session.
        /// </summary>
        private const int IconSize = 128;

        /// <summary>The greyed twin of a clipped icon, or the clip itself.</summary>
        public static Sprite Grey(Sprite clipped) =>
            clipped != null && Greyed.TryGetValue(clipped, out Sprite grey) && grey != null ? grey : clipped;

        /// <summary>Rec. 601 luma weights (0.299/0.587/0.114); alpha untouched.</summary>
        internal static Color Desaturate(Color c)
        {
            float luma = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
            return new Color(luma, luma, luma, c.a);
        }

        /// <summary>
        /// The icon clipped to the mask's alpha, memoised on (icon, mask, zoom), with a greyed twin baked
        /// alongside. Both inputs are read as their actual — possibly packed-atlas — pixels via
        /// rect/textureRect; non-readable textures are staged through a blit.
        /// </summary>
        /// <remarks>
        /// <paramref name="zoom"/> scales the icon about its centre while the mask stays fixed.
        /// Bilinear sampling is used unless the icon's texture uses point filtering.
        /// </remarks>
        public static Sprite Clip(Sprite src, Sprite mask, float zoom = 1f)
        {
            // A missing icon or mask returns the icon as it is, uncached.
            if (src == null || mask == null) return src;

            // The key uses the exact float zoom, so 1 and 1.0001 bake separately. A destroyed
            // cached sprite compares equal to null and is rebaked.
            if (Clipped.TryGetValue((src, mask, zoom), out Sprite cached) && cached != null) return cached;

            Color[] px = ReadPixels(src, out int w, out int h);
            Color[] mpx = ReadPixels(mask, out int mw, out int mh);
            bool bilinear = src.texture.filterMode != FilterMode.Point;

            // The output is always IconSize square, whatever the source size.
            var buf = new Color[IconSize * IconSize];
            for (int y = 0; y < IconSize; y++)
            {
                for (int x = 0; x < IconSize; x++)
                {
                    // Bake centre is 0.5/0.5: zooming scales the icon about the middle of the circle.
                    float mu = (x + 0.5f) / IconSize;
                    float mv = (y + 0.5f) / IconSize;
                    // Example: with zoom 2, mu 0 maps to u 0.25, so the middle half of the icon
                    // fills the bake. Samples outside 0..1 clamp to edge pixels.
                    float u = 0.5f + (mu - 0.5f) / zoom;
                    float v = 0.5f + (mv - 0.5f) / zoom;
                    Color c = bilinear ? Bilinear(px, w, h, u, v) : Nearest(px, w, h, u, v);
                    // The mask is binary: alpha above 0.001 keeps the icon's alpha, anything else
                    // is cleared. The mask is sampled at mu/mv, so it does not zoom.
                    c.a *= Nearest(mpx, mw, mh, mu, mv).a > 0.001f ? 1f : 0f;
                    buf[y * IconSize + x] = c;
                }
            }

            Sprite clipped = MakeSprite(buf, src.name + "_round");
            // buf is desaturated in place only after the colour sprite's texture has been filled
            // from it.
            for (int i = 0; i < buf.Length; i++) buf[i] = Desaturate(buf[i]);
            // Greyed is keyed by the clipped sprite, so Grey only finds twins of sprites made by
            // Clip.
            Greyed[clipped] = MakeSprite(buf, src.name + "_round_grey");
            return Clipped[(src, mask, zoom)] = clipped;
        }

        private static Sprite MakeSprite(Color[] px, string name)
        {
            var tex = new Texture2D(IconSize, IconSize, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            tex.SetPixels(px);
            // The texture is uploaded without mipmaps and made non-readable, which drops its
            // CPU-side pixel copy.
            tex.Apply(false, true);
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, IconSize, IconSize), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A mip-mapped RGBA32 copy of the texture with the pixels <paramref name="grey"/> picks desaturated;
        /// its colour space follows the source.
        /// </summary>
        internal static Texture2D DesaturatedCopy(Texture2D src, System.Func<int, int, bool> grey, string name)
        {
            int w = src.width;
            int h = src.height;
            Color[] px = ReadTexture(src, 0, 0, w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (grey(x, y)) px[y * w + x] = Desaturate(px[y * w + x]);

            // The copy keeps the source's sRGB or linear colour space.
            bool linear = !UnityEngine.Experimental.Rendering.GraphicsFormatUtility.IsSRGBFormat(src.graphicsFormat);
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true, linear)
            {
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = name,
            };
            tex.SetPixels(px);
            tex.Apply(true, true);
            return tex;
        }

        private static Color[] ReadPixels(Sprite sprite, out int w, out int h)
        {
            w = Mathf.RoundToInt(sprite.rect.width);
            h = Mathf.RoundToInt(sprite.rect.height);

            Rect tr = sprite.textureRect;
            int sw = Mathf.RoundToInt(tr.width);
            int sh = Mathf.RoundToInt(tr.height);
            Color[] block = ReadTexture(sprite.texture, Mathf.RoundToInt(tr.x), Mathf.RoundToInt(tr.y), sw, sh);
            // Sprites that are not tightly packed return the block directly.
            if (sw == w && sh == h) return block;

            // Tightly packed sprites: the block sits at textureRectOffset inside the sprite's rect;
            // anything not covered by the block stays transparent.
            var px = new Color[w * h];
            // Example: a 128x128 rect with a 100x90 block at offset (14, 19) fills x 14–113 and y
            // 19–108.
            int ox = Mathf.RoundToInt(sprite.textureRectOffset.x);
            int oy = Mathf.RoundToInt(sprite.textureRectOffset.y);
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    int dx = x + ox;
                    int dy = y + oy;
                    if (dx >= 0 && dx < w && dy >= 0 && dy < h)
                        px[dy * w + dx] = block[y * sw + x];
                }
            return px;
        }

        private static Color[] ReadTexture(Texture2D tex, int x0, int y0, int w, int h)
        {
            if (tex.isReadable) return tex.GetPixels(x0, y0, w, h);

            // Non-readable textures are read back through a blit into a temporary render texture,
            // in the texture's own colour space.
            bool srgb = UnityEngine.Experimental.Rendering.GraphicsFormatUtility.IsSRGBFormat(tex.graphicsFormat);
            // The whole texture is blitted, and only the requested sub-rect is read back.
            RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32, srgb ? RenderTextureReadWrite.sRGB : RenderTextureReadWrite.Linear);
            RenderTexture prev = RenderTexture.active;
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;

            var readback = new Texture2D(w, h, TextureFormat.RGBA32, false, !srgb);
            // ReadPixels reads from the active render texture, which is why it was set above and
            // is restored below.
            readback.ReadPixels(new Rect(x0, y0, w, h), 0, 0);
            readback.Apply(false, false);

            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);

            Color[] px = readback.GetPixels();
            Object.Destroy(readback);
            return px;
        }

        private static Color Nearest(Color[] px, int w, int h, float u, float v) =>
            px[Mathf.Clamp((int)(v * h), 0, h - 1) * w + Mathf.Clamp((int)(u * w), 0, w - 1)];

        private static Color Bilinear(Color[] px, int w, int h, float u, float v)
        {
            // The −0.5 aligns samples with pixel centres. With w = 4, u = 0.5 gives fx = 1.5, an
            // even blend of pixels 1 and 2.
            float fx = Mathf.Clamp(u * w - 0.5f, 0f, w - 1f);
            float fy = Mathf.Clamp(v * h - 0.5f, 0f, h - 1f);
            int x0 = (int)fx;
            int y0 = (int)fy;
            int x1 = Mathf.Min(x0 + 1, w - 1);
            int y1 = Mathf.Min(y0 + 1, h - 1);
            float tx = fx - x0;
            float ty = fy - y0;
            Color a = Color.Lerp(px[y0 * w + x0], px[y0 * w + x1], tx);
            Color b = Color.Lerp(px[y1 * w + x0], px[y1 * w + x1], tx);
            return Color.Lerp(a, b, ty);
        }

        private static readonly Dictionary<(Sprite, Sprite, float), Sprite> Clipped = new Dictionary<(Sprite, Sprite, float), Sprite>();
        private static readonly Dictionary<Sprite, Sprite> Greyed = new Dictionary<Sprite, Sprite>();
    }
}
