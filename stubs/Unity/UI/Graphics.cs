// Stand-in for Unity (UnityEngine.UI): lets the plug-in run here; not the engine. Graphics hold their data,
// take raycasts over their rect and rebuild their mesh into a VertexHelper once per frame when dirty; nothing draws.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    // Runs once per rendered frame (and on Canvas.ForceUpdateCanvases): lays out every layout root, then
    // rebuilds the meshes of dirty graphics.
    public static class CanvasUpdateRegistry
    {
        private static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Canvas.willRenderCanvases += PerformUpdate;
        }

        private static void PerformUpdate()
        {
            // Every registered layout root is laid out and every active graphic is checked each
            // frame, where Unity rebuilds only the layouts and graphics queued as dirty.
            foreach (RectTransform root in LayoutRebuilder.Roots())
                Guard(() => LayoutRebuilder.ForceRebuildLayoutImmediate(root));
            foreach (Graphic g in Graphic.ActiveGraphics())
                Guard(g.Rebuild);
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>
    /// Holds only positions, colors, uv0 and indices, with no way to read them back; Unity's
    /// VertexHelper also carries normals, tangents and more UV channels and can fill a Mesh.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0s = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uv0s.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0s.Add(uv0);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, new Vector4(uv0.x, uv0.y, 0f, 0f));

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void Dispose() => Clear();
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> s_Active = new List<Graphic>();
        private static readonly VertexHelper s_VertexHelper = new VertexHelper();
        private static Texture2D s_White;

        private Color m_Color = Color.white;
        private bool m_VertsDirty = true;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        public RectTransform rectTransform => transform as RectTransform;

        // The nearest enabled Canvas on this object or above it.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) return c;
                return null;
            }
        }

        protected static Texture2D s_WhiteTexture
        {
            get
            {
                if (s_White != null) return s_White;
                s_White = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                s_White.SetPixel(0, 0, Color.white);
                s_White.Apply();
                return s_White;
            }
        }

        public virtual Texture mainTexture => s_WhiteTexture;

        internal static List<Graphic> ActiveGraphics()
        {
            s_Active.RemoveAll(g => g == null);
            return new List<Graphic>(s_Active);
        }

        protected override void OnEnable()
        {
            CanvasUpdateRegistry.Hook();
            if (!s_Active.Contains(this)) s_Active.Add(this);
            SetAllDirty();
        }

        protected override void OnDisable() => s_Active.Remove(this);

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty() => m_VertsDirty = true;
        /// <summary>
        /// SetLayoutDirty and SetMaterialDirty do nothing, and SetVerticesDirty only sets the flag
        /// Rebuild reads; in Unity each one queues a rebuild with CanvasUpdateRegistry or
        /// LayoutRebuilder.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }

        // Rebuilds the mesh of a dirty graphic, as the canvas does before it draws.
        internal void Rebuild()
        {
            if (!m_VertsDirty || !IsActive()) return;
            m_VertsDirty = false;
            s_VertexHelper.Clear();
            // The mesh stays in the shared helper and goes nowhere, where Unity then runs the
            // IMeshModifier components, such as Shadow and Outline, and hands the mesh to the
            // CanvasRenderer.
            OnPopulateMesh(s_VertexHelper);
        }

        // The default mesh: one quad over the rect in the graphic's color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // No pixel snapping: the rect as it is.
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : Rect.zero;

        // Whether the parents let a raycast at this point reach the graphic: every enabled canvas group must
        // block raycasts and every raycast filter must accept the point, up to a canvas that overrides sorting.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is CanvasGroup group)
                    {
                        // A group's ignoreParentGroups is not read, so groups above it still
                        // count; in Unity such a group ends the check of groups higher up.
                        if (group.enabled && !group.blocksRaycasts) return false;
                    }
                    else if (c is ICanvasRaycastFilter filter && (!(c is Behaviour b) || b.isActiveAndEnabled)
                             && !filter.IsRaycastLocationValid(sp, eventCamera))
                        return false;
                }
                if (t.GetComponent<Canvas>() is Canvas canvas && canvas.overrideSorting) break;
            }
            return true;
        }

        // The order the graphic is drawn in: its canvas's sorting order, then its place in the hierarchy.
        internal int[] DrawOrder()
        {
            var key = new List<int>();
            int? order = null;
            for (Transform t = transform; t != null; t = t.parent)
            {
                key.Add(t.GetSiblingIndex());
                if (order == null && t.GetComponent<Canvas>() is Canvas c && (c.overrideSorting || c.isRootCanvas)) order = c.sortingOrder;
            }
            key.Add(order ?? 0);
            key.Reverse();
            return key.ToArray();
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Has no mesh of its own, so sprite, type and preserveAspect leave the default colored quad
    /// unchanged, where Unity draws the sprite according to its type.
    /// </summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        private Sprite m_Sprite;
        private Type m_Type;

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
        }

        public Type type
        {
            get => m_Type;
            set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); }
        }

        public bool preserveAspect;

        public override Texture mainTexture => sprite != null ? sprite.texture : s_WhiteTexture;

        // A simple or filled sprite prefers its own size; a sliced or tiled one has no preferred size.
        private float SpriteSize(int axis) => sprite == null || type == Type.Sliced || type == Type.Tiled ? 0f : axis == 0 ? sprite.rect.width : sprite.rect.height;

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth => 0f;
        /// <summary>
        /// Unity divides the sprite size by pixelsPerUnit and gives sliced or tiled sprites the
        /// size of their borders.
        /// </summary>
        public float preferredWidth => SpriteSize(0);
        public float flexibleWidth => -1f;
        public float minHeight => 0f;
        public float preferredHeight => SpriteSize(1);
        public float flexibleHeight => -1f;
        public int layoutPriority => 0;
    }

    /// <summary>
    /// Builds no glyphs: the default colored quad stands in for the text, where Unity fills the
    /// mesh from the TextGenerator.
    /// </summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        private string m_Text = string.Empty;
        private TextGenerator m_Generator, m_LayoutGenerator;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle = FontStyle.Normal;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;
        public bool supportRichText = true;
        public float lineSpacing = 1f;

        public TextGenerator cachedTextGenerator => m_Generator ?? (m_Generator = new TextGenerator());
        public TextGenerator cachedTextGeneratorForLayout => m_LayoutGenerator ?? (m_LayoutGenerator = new TextGenerator());

        // Device pixels per canvas unit.
        public float pixelsPerUnit => canvas != null ? canvas.scaleFactor : 1f;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            generationExtents = extents,
            font = font,
            fontSize = fontSize,
            fontStyle = fontStyle,
            color = color,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            scaleFactor = pixelsPerUnit,
            textAnchor = alignment,
            verticalOverflow = verticalOverflow,
            horizontalOverflow = horizontalOverflow,
            pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
            generateOutOfBounds = false
        };

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth => 0f;
        public float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public float flexibleWidth => -1f;
        public float minHeight => 0f;
        // The height at the rect's current width.
        public float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit;
        public float flexibleHeight => -1f;
        public int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); }
        }

        /// <summary>
        /// The quad's UVs stay 0 to 1 whatever this holds, where Unity maps the quad to uvRect.
        /// </summary>
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => texture != null ? texture : s_WhiteTexture;
    }

    // Both masks let raycasts reach their children only inside the mask's own rect.
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        public bool showMaskGraphic = true;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform => transform as RectTransform;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        /// <summary>
        /// Never applied, because Shadow has no ModifyMesh here, where Unity's Shadow adds a copy
        /// of the mesh offset by effectDistance in effectColor.
        /// </summary>
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }
}
