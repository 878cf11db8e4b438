// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine. Textures holding pixels, render textures as plain pixel data, sprites.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, RGBAFloat = 20 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        // Pixels row by row from the bottom-left corner, as Unity orders them.
        [NonSerialized] internal Color[] m_pixels = new Color[0];
        internal int m_width, m_height;
        internal bool m_linear;

        public int width => m_width;
        public int height => m_height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public virtual bool isReadable => true;
        public virtual GraphicsFormat graphicsFormat => m_linear ? GraphicsFormat.R8G8B8A8_UNorm : GraphicsFormat.R8G8B8A8_SRGB;

        internal void Allocate(int w, int h) { m_width = w; m_height = h; m_pixels = new Color[w * h]; }

        internal override Object CloneAsset()
        {
            var copy = (Texture)base.CloneAsset();
            copy.m_pixels = (Color[])m_pixels.Clone();
            return copy;
        }
    }

    public sealed class Texture2D : Texture
    {
        private TextureFormat m_format;
        private bool m_readable = true;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_format = textureFormat;
            m_linear = linear;
            Allocate(width, height);
        }

        public override bool isReadable => m_readable;

        // Eight-bit formats keep each channel as a byte, as the GPU texture would.
        private Color Store(Color c)
        {
            if (m_format == TextureFormat.RGBAFloat) return c;
            c = (Color32)c;
            if (m_format == TextureFormat.RGB24) c.a = 1f;
            return c;
        }

        private void CheckReadable() { if (!m_readable) throw new UnityException($"Texture '{name}' is not readable."); }

        public void SetPixel(int x, int y, Color color) { CheckReadable(); if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = Store(color); }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says.
        /// Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { CheckReadable(); return m_pixels[Mathf.Clamp(y, 0, m_height - 1) * m_width + Mathf.Clamp(x, 0, m_width - 1)]; }
        public Color[] GetPixels() { CheckReadable(); return (Color[])m_pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x + blockWidth > m_width || y + blockHeight > m_height) throw new ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) Array.Copy(m_pixels, (y + row) * m_width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_width, m_height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            if (colors.Length != blockWidth * blockHeight) throw new ArgumentException("Array size must match the block size");
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    m_pixels[(y + row) * m_width + x + col] = Store(colors[row * blockWidth + col]);
        }

        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

        public void Apply() => Apply(true, false);
        /// <summary>
        /// Only makeNoLongerReadable has an effect here: no mipmaps are built and nothing is
        /// uploaded, because the pixel array is the only copy. Graphics.Blit therefore sees
        /// SetPixels results before Apply, unlike Unity, where the GPU copy changes only on Apply.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) m_readable = false; }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { CheckReadable(); m_format = format; Allocate(width, height); return true; }

        // Copies from RenderTexture.active (the source rectangle) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            // With no active render texture this stub logs an error and leaves the texture
            // unchanged. Unity reads from the screen instead.
            if (active == null) { Debug.LogError("ReadPixels called without an active render texture."); return; }
            for (int row = 0; row < (int)source.height; row++)
                for (int col = 0; col < (int)source.width; col++)
                {
                    int sx = (int)source.x + col, sy = (int)source.y + row, dx = destX + col, dy = destY + row;
                    if (sx < active.m_width && sy < active.m_height && dx < m_width && dy < m_height)
                        m_pixels[dy * m_width + dx] = Store(active.m_pixels[sy * active.m_width + sx]);
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Every call makes a new texture and ignores the format, keeping only the linear flag, and
        /// ReleaseTemporary destroys it. Unity hands out and takes back textures from a reused
        /// pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depthBuffer) { m_linear = readWrite == RenderTextureReadWrite.Linear };

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static class Graphics
    {
        // Copies the source pixels into the destination, scaled to its size (nearest pixel).
        public static void Blit(Texture source, RenderTexture dest)
        {
            // RenderTexture.active is left as it was. Unity's Blit makes dest the active render
            // target afterwards, so a ReadPixels call right after Blit reads dest in Unity but not
            // here.
            for (int y = 0; y < dest.m_height; y++)
                for (int x = 0; x < dest.m_width; x++)
                    dest.m_pixels[y * dest.m_width + x] = source.m_pixels[y * source.m_height / dest.m_height * source.m_width + x * source.m_width / dest.m_width];
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public bool packed => false;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // The pivot is given relative to the rect (0..1) and kept in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite: the rect lies outside the texture.");
                return null;
            }
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        // Any shader name resolves to one named shader object.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it cannot find. Here every name gets a shader,
            // made again if the cached one was destroyed.
            if (!s_shaders.TryGetValue(name, out Shader shader) || !shader) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    // A named shader; nothing is drawn.
    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; }

        public Shader shader { get; set; }

        internal override Object CloneAsset() => new Material(this);
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8 }

    public static class GraphicsFormatUtility
    {
        public static bool IsSRGBFormat(GraphicsFormat format) => format.ToString().Contains("SRGB");
    }
}
