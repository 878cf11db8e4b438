// Stand-in for Unity (UnityEngine.UI): lets the plug-in run here; not the engine. Layout groups, layout
// elements and size fitters that size and place rects, on ForceRebuildLayoutImmediate and once per frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public static class LayoutUtility
    {
        // The value of the highest-priority element that sets it (the largest among equals), else the default.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float value = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (priority > maxPriority) { value = v; maxPriority = priority; }
                else if (v > value) value = v;
            }
            return value;
        }

        public static float GetMinSize(RectTransform rect, int axis) =>
            GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight, 0f);

        public static float GetPreferredSize(RectTransform rect, int axis) =>
            Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f));

        public static float GetFlexibleSize(RectTransform rect, int axis) =>
            GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, 0f);
    }

    /// <summary>
    /// Unity lays out only roots marked for rebuild, but here Register keeps every fitter and group
    /// in the list that Roots walks on every frame.
    /// </summary>
    public static class LayoutRebuilder
    {
        private static readonly List<Behaviour> s_Controllers = new List<Behaviour>();

        internal static void Register(Behaviour controller)
        {
            CanvasUpdateRegistry.Hook();
            if (!s_Controllers.Contains(controller)) s_Controllers.Add(controller);
        }

        internal static void Unregister(Behaviour controller) => s_Controllers.Remove(controller);

        // The topmost rect of each active layout: a controller's rect, raised while its parent is a layout group.
        internal static List<RectTransform> Roots()
        {
            s_Controllers.RemoveAll(c => c == null);
            var roots = new List<RectTransform>();
            foreach (Behaviour c in s_Controllers)
            {
                if (!c.isActiveAndEnabled || !(c.transform is RectTransform rect)) continue;
                while (rect.parent is RectTransform parent && Enabled<ILayoutGroup>(parent).Count > 0) rect = parent;
                if (!roots.Contains(rect)) roots.Add(rect);
            }
            return roots;
        }

        // Widths first, then heights: sizes are gathered bottom-up, then set top-down, fitters before groups.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Control(layoutRoot, c => c.SetLayoutHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
            Control(layoutRoot, c => c.SetLayoutVertical());
        }

        private static List<T> Enabled<T>(Transform t) where T : class
        {
            var list = new List<T>();
            foreach (Component c in t.GetComponents<Component>())
                if (c is T item && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(item);
            return list;
        }

        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var elements = Enabled<ILayoutElement>(rect);
            if (elements.Count == 0 && Enabled<ILayoutGroup>(rect).Count == 0) return;
            for (int i = 0; i < rect.childCount; i++) Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (ILayoutElement e in elements) action(e);
        }

        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0) return;
            foreach (ILayoutController c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController)) action(c);
            for (int i = 0; i < rect.childCount; i++) Control(rect.GetChild(i) as RectTransform, action);
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit = FitMode.Unconstrained;
        public FitMode verticalFit = FitMode.Unconstrained;

        protected override void OnEnable() => LayoutRebuilder.Register(this);
        protected override void OnDisable() => LayoutRebuilder.Unregister(this);

        public void SetLayoutHorizontal() => Fit(0, horizontalFit);
        public void SetLayoutVertical() => Fit(1, verticalFit);

        private void Fit(int axis, FitMode fit)
        {
            if (fit == FitMode.Unconstrained) return;
            var rect = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;

        private Vector2 m_TotalMin, m_TotalPreferred, m_TotalFlexible;
        protected readonly List<RectTransform> rectChildren = new List<RectTransform>();

        protected RectTransform rectTransform => (RectTransform)transform;

        protected override void OnEnable() => LayoutRebuilder.Register(this);
        protected override void OnDisable() => LayoutRebuilder.Unregister(this);

        // The active children that take part in the layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                if (!(rectTransform.GetChild(i) is RectTransform child) || !child.gameObject.activeInHierarchy) continue;
                bool ignored = false;
                foreach (Component c in child.GetComponents<Component>())
                    if (c is ILayoutIgnorer ig && ig.ignoreLayout && (!(c is Behaviour b) || b.isActiveAndEnabled)) ignored = true;
                if (!ignored) rectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public float minWidth => m_TotalMin.x;
        public float preferredWidth => m_TotalPreferred.x;
        public float flexibleWidth => m_TotalFlexible.x;
        public float minHeight => m_TotalMin.y;
        public float preferredHeight => m_TotalPreferred.y;
        public float flexibleHeight => m_TotalFlexible.y;
        public int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => m_TotalMin[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferred[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexible[axis];

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMin[axis] = totalMin;
            m_TotalPreferred[axis] = totalPreferred;
            m_TotalFlexible[axis] = totalFlexible;
        }

        // 0 for left/top, 0.5 for the middle, 1 for right/bottom.
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        // Places a child measured from the parent's top-left corner, x to the right and y downwards.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            // Unity also records these anchors, the size and the position as driven in a
            // DrivenRectTransformTracker, which does not happen here.
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 position = rect.anchoredPosition;
            position[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = position;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
        public bool childControlHeight = true;

        private void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (!(axis == 0 ? childControlWidth : childControlHeight))
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0f;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) flexible = Mathf.Max(flexible, 1f);
        }

        // Sums the children along the group's axis and takes the largest across it.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        // Across the axis each child fills the inner size within its limits; along it the children share
        // the space between their minimum and preferred sizes, and what is left by flexibility.
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
            float alignment = GetAlignmentOnAxis(axis);
            if (isVertical ^ (axis == 1))
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (RectTransform child in rectChildren)
                {
                    GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                    float required = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float start = GetStartOffset(axis, required);
                    if (controlSize) SetChildAlongAxis(child, axis, start, required);
                    else SetChildAlongAxis(child, axis, start + (required - child.sizeDelta[axis]) * alignment, child.sizeDelta[axis]);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float flexibleMultiplier = 0f;
            float surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0f)
            {
                if (GetTotalFlexibleSize(axis) == 0f) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else flexibleMultiplier = surplus / GetTotalFlexibleSize(axis);
            }
            float minMaxLerp = GetTotalMinSize(axis) != GetTotalPreferredSize(axis)
                ? Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)))
                : 0f;
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * flexibleMultiplier;
                if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignment, child.sizeDelta[axis]);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }
}
