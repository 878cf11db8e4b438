// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine. PNG decoding and placeholder asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Unity keeps ImageConversion in the module assembly UnityEngine.ImageConversionModule; here that name resolves to this assembly.
#pragma warning disable CA2255 // the stand-in maps Unity's module assemblies as soon as it is loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void MapModuleAssemblies() =>
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
                new AssemblyName(args.Name).Name.StartsWith("UnityEngine.", StringComparison.Ordinal) ? typeof(Object).Assembly : null;

        public static bool LoadImage(Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        // Reads a PNG (8- or 16-bit grey, RGB, palette, grey+alpha or RGBA, not interlaced) into the texture, resizing it.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG data is decoded here, and any other data returns false. Unity's LoadImage
            // also reads JPG.
            if (!Png.TryDecode(data, out int width, out int height, out Color32[] rows)) return false;
            tex.Reinitialize(width, height, TextureFormat.RGBA32, false);
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++) Array.Copy(rows, (height - 1 - y) * width, pixels, y * width, width);
            tex.SetPixels32(pixels);
            tex.Apply(false, markNonReadable);
            return true;
        }

        private static class Png
        {
            private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

            // Pixels top row first.
            internal static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
            {
                width = height = 0;
                pixels = null;
                if (data == null || data.Length < 8 || !data.Take(8).SequenceEqual(Signature)) return false;
                int bitDepth = 0, colorType = 0, interlace = 0;
                byte[] palette = new byte[0], transparency = new byte[0];
                var idat = new MemoryStream();
                for (int pos = 8; pos + 8 <= data.Length;)
                {
                    int length = BigEndian(data, pos);
                    string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (length < 0 || pos + 12 + length > data.Length) return false;
                    var chunk = new ArraySegment<byte>(data, pos + 8, length);
                    if (type == "IHDR")
                    {
                        width = BigEndian(data, pos + 8);
                        height = BigEndian(data, pos + 12);
                        bitDepth = data[pos + 16];
                        colorType = data[pos + 17];
                        interlace = data[pos + 20];
                    }
                    else if (type == "PLTE") palette = chunk.ToArray();
                    else if (type == "tRNS") transparency = chunk.ToArray();
                    else if (type == "IDAT") idat.Write(data, pos + 8, length);
                    else if (type == "IEND") break;
                    pos += 12 + length;
                }
                int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
                if (width <= 0 || height <= 0 || channels == 0 || interlace != 0 || (bitDepth != 8 && bitDepth != 16 && (bitDepth > 8 || channels != 1))) return false;

                byte[] raw;
                try
                {
                    idat.Position = 0;
                    using var inflater = new ZLibStream(idat, CompressionMode.Decompress);
                    using var output = new MemoryStream();
                    inflater.CopyTo(output);
                    raw = output.ToArray();
                }
                catch (InvalidDataException) { return false; }

                int bitsPerPixel = channels * bitDepth, stride = (width * bitsPerPixel + 7) / 8, bpp = Math.Max(1, bitsPerPixel / 8);
                if (raw.Length < height * (stride + 1)) return false;
                var previous = new byte[stride];
                var line = new byte[stride];
                pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    int filter = raw[y * (stride + 1)];
                    Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? line[i - bpp] : 0, b = previous[i], c = i >= bpp ? previous[i - bpp] : 0;
                        line[i] = (byte)(line[i] + filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 });
                    }
                    for (int x = 0; x < width; x++) pixels[y * width + x] = Pixel(line, x, bitDepth, colorType, channels, palette, transparency);
                    (previous, line) = (line, previous);
                }
                return true;
            }

            private static Color32 Pixel(byte[] line, int x, int bitDepth, int colorType, int channels, byte[] palette, byte[] transparency)
            {
                if (bitDepth < 8)
                {
                    int bit = x * bitDepth, value = (line[bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1);
                    if (colorType == 3) return Palette(value, palette, transparency);
                    byte grey = (byte)(value * 255 / ((1 << bitDepth) - 1));
                    return new Color32(grey, grey, grey, 255);
                }
                int step = bitDepth / 8, at = x * channels * step;
                byte Channel(int i) => line[at + i * step];
                switch (colorType)
                {
                    case 0: return new Color32(Channel(0), Channel(0), Channel(0), 255);
                    case 2: return new Color32(Channel(0), Channel(1), Channel(2), 255);
                    case 3: return Palette(line[x], palette, transparency);
                    case 4: return new Color32(Channel(0), Channel(0), Channel(0), Channel(1));
                    default: return new Color32(Channel(0), Channel(1), Channel(2), Channel(3));
                }
            }

            private static Color32 Palette(int index, byte[] palette, byte[] transparency) =>
                index * 3 + 2 < palette.Length
                    ? new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], index < transparency.Length ? transparency[index] : (byte)255)
                    : new Color32(0, 0, 0, 255);

            private static int Paeth(int a, int b, int c)
            {
                int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
            }

            private static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }
    }

    // A placeholder bundle: UTF-8 text with one asset name per non-empty line. Loading an asset gives a
    // blank object of the asked type, named after the asset (a GameObject is a template outside the scene).
    // After a prefab's name the line may list the components it carries, each a full type name followed by
    // its field values (Field=Value); such a prefab also holds one empty child where its particles would be.
    public class AssetBundle : Object
    {
        private string[] m_assetNames = new string[0];
        private Dictionary<string, string[]> m_prefabParts = new Dictionary<string, string[]>();
        private readonly Dictionary<(string, Type), Object> m_loaded = new Dictionary<(string, Type), Object>();

        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);

        /// <summary>
        /// The crc argument is ignored here. Unity compares a non-zero crc with the bundle's
        /// contents and fails the load when they differ.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null) return null;
            string[][] lines = Encoding.UTF8.GetString(binary).Split('\n')
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { m_assetNames = lines.Select(l => l[0]).ToArray(), m_prefabParts = lines.ToDictionary(l => l[0], l => l.Skip(1).ToArray()), name = "" };
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return LoadFromMemory(buffer.ToArray());
        }

        public string[] GetAllAssetNames() => (string[])m_assetNames.Clone();

        // An asset is found by its full path or by its file name, ignoring case.
        public bool Contains(string name) => Resolve(name) != null;

        private string Resolve(string name) => m_assetNames.FirstOrDefault(a =>
            string.Equals(a, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(Path.GetFileName(a), name, StringComparison.OrdinalIgnoreCase));

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type)
        {
            string asset = Resolve(name);
            if (asset == null || m_destroyed) return null;
            // Loading by the base Object type always gives a GameObject placeholder here, whatever
            // the asset is. Unity returns the asset's own main object, such as a Texture2D for a
            // texture.
            if (type == typeof(Object)) type = typeof(GameObject);
            if (m_loaded.TryGetValue((asset, type), out Object loaded) && loaded) return loaded;
            return m_loaded[(asset, type)] = Placeholder(Path.GetFileNameWithoutExtension(asset), type, m_prefabParts[asset]);
        }

        /// <summary>
        /// Every listed name gives an asset of type T, built as a placeholder. Unity returns only
        /// the assets in the bundle that really are of type T.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object => m_assetNames.Select(LoadAsset<T>).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in m_loaded.Values) DestroyImmediate(o);
            m_loaded.Clear();
            m_destroyed = true;
        }

        private static Object Placeholder(string assetName, Type type, string[] parts)
        {
            Object asset;
            if (type == typeof(GameObject)) asset = Prefab(assetName, parts);
            else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = assetName };
                asset = type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f)) : texture;
            }
            else if (type == typeof(Material)) asset = new Material(Shader.Find("Standard"));
            else if (typeof(Component).IsAssignableFrom(type)) asset = new GameObject(assetName, false, inScene: false).AddComponent(type);
            else asset = (Object)Cloner.CreateInstance(type);
            asset.name = assetName;
            return asset;
        }

        private static GameObject Prefab(string assetName, string[] parts)
        {
            var prefab = new GameObject(assetName, false, inScene: false);
            Component component = null;
            foreach (string part in parts)
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(part)).First(t => t != null);
                    component = prefab.AddComponent(type);
                    continue;
                }
                FieldInfo field = component.GetType().GetField(part.Substring(0, equals));
                string value = part.Substring(equals + 1);
                field.SetValue(component, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value)
                    : Convert.ChangeType(value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (parts.Length > 0) new GameObject("Particles", false, inScene: false).transform.AttachTo(prefab.transform);
            return prefab;
        }
    }
}
