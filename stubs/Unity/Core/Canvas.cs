// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine. Canvas, camera projection and deterministic text measuring.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        // Raised once a frame after LateUpdate, and by ForceUpdateCanvases (layout hooks in here, as in Unity).
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform.m_parent == null || transform.m_parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas => isRootCanvas ? this : transform.m_parent.GetComponentsInParent<Canvas>(true).Last();

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        public bool hasRectClipping { get; private set; }
        public Rect clipRect { get; private set; }
        public Vector2 clippingSoftness { get; set; }

        public void EnableRectClipping(Rect rect) { clipRect = rect; hasRectClipping = true; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    // Perspective projection onto the screen; nothing is drawn.
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        private static float Aspect => (float)Screen.width / Screen.height;

        // The first enabled camera tagged "MainCamera".
        public static Camera main => Scene.Objects.Where(go => go.activeInHierarchy && go.tag == "MainCamera")
            .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            if (halfHeight == 0f) return new Vector3(0f, 0f, local.z);
            return new Vector3((local.x / (halfHeight * Aspect) + 1f) * 0.5f * Screen.width, (local.y / halfHeight + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>
        /// The ray starts at the camera's position here. Unity starts it on the near clip plane,
        /// with the same direction.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Ray(transform.position, transform.rotation * new Vector3((position.x / Screen.width * 2f - 1f) * t * Aspect, (position.y / Screen.height * 2f - 1f) * t, 1f));
        }
    }

    public static class RectTransformUtility
    {
        // A null camera means screen-space overlay: screen pixels are world coordinates, seen along +z.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(along) < 1E-06f) return false;
            worldPoint = ray.GetPoint(Vector3.Dot(rect.position - ray.origin, normal) / along);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
    }

    // ---- text ----

    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public Material material { get; set; }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    // Deterministic measure: each character is half the font size wide, each line one font size (times line spacing) high.
    public sealed class TextGenerator
    {
        private static readonly Regex s_tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        public float GetPreferredWidth(string str, TextGenerationSettings settings) =>
            Lines(str, settings, float.PositiveInfinity).Select(l => l.Length).DefaultIfEmpty(0).Max() * CharWidth(settings);

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float width = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f ? settings.generationExtents.x : float.PositiveInfinity;
            return Lines(str, settings, width).Count * settings.fontSize * Scale(settings) * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f);
        }

        private static float Scale(TextGenerationSettings settings) => settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
        private static float CharWidth(TextGenerationSettings settings) => 0.5f * settings.fontSize * Scale(settings);

        // Splits at line breaks and wraps greedily at spaces to the given width.
        private static List<string> Lines(string str, TextGenerationSettings settings, float width)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(str)) return lines;
            if (settings.richText) str = s_tags.Replace(str, "");
            int perLine = float.IsPositiveInfinity(width) ? int.MaxValue : Math.Max(1, (int)(width / CharWidth(settings)));
            foreach (string paragraph in str.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= perLine || line.Length == 0) line = candidate;
                    else { lines.Add(line); line = word; }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
