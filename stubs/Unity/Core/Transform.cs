// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine. Transform hierarchy and RectTransform layout math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public virtual Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public virtual Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public virtual Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent != null ? m_parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_parent != null ? m_parent.rotation * localRotation : localRotation;
            set => localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value;
        }

        public Vector3 lossyScale => m_parent != null ? Vector3.Scale(m_parent.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return m_parent != null ? m_parent.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(localRotation) * ((m_parent != null ? m_parent.InverseTransformPoint(point) : point) - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x != 0f ? p.x / s.x : 0f, s.y != 0f ? p.y / s.y : 0f, s.z != 0f ? p.z / s.z : 0f);
        }

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation *= q;
            else rotation = q * rotation;
        }

        // ---- hierarchy ----

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            if (parent != null && parent.IsChildOf(this)) { Debug.LogError("Cannot parent a transform to one of its own children."); return; }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            AttachTo(parent);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                position = worldPosition;
            }
            gameObject.RefreshHierarchy();
        }

        private static float Divide(float a, float b) => b != 0f ? a / b : a;

        // Moves this transform to the end of the new parent's children, keeping its local values.
        internal void AttachTo(Transform parent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
        }

        internal virtual void CopyLocalFrom(Transform source)
        {
            m_localPosition = source.m_localPosition;
            m_localRotation = source.m_localRotation;
            m_localScale = source.m_localScale;
        }

        public Transform GetChild(int index) => m_children[index];
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
                if (t == parent) return true;
            return false;
        }

        // A path of child names separated by '/'; each step looks at direct children, inactive ones too.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.m_children.Find(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>
        /// A root transform always reports 0 here. In Unity a root's sibling index is its place
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => m_parent != null ? m_parent.m_children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            // Roots are left as they are here, while Unity reorders a root among the scene's root
            // objects.
            if (m_parent == null) return;
            List<Transform> siblings = m_parent.m_children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// The children are copied first, so reparenting or reordering children inside a foreach
        /// neither skips nor repeats any. Unity's enumerator reads the live child list by index,
        /// where such changes do.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { Drive(); return m_AnchorMin; } set { Drive(); m_AnchorMin = value; } }
        public Vector2 anchorMax { get { Drive(); return m_AnchorMax; } set { Drive(); m_AnchorMax = value; } }
        public Vector2 anchoredPosition { get { Drive(); return m_AnchoredPosition; } set { Drive(); m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { Drive(); return m_SizeDelta; } set { Drive(); m_SizeDelta = value; } }
        public Vector2 pivot { get { Drive(); return m_Pivot; } set { Drive(); m_Pivot = value; } }

        // The lower-left corner relative to the lower-left anchor, and the upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        // The rectangle in local space: its size is sizeDelta plus the anchored share of the parent's size.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(ParentSize(), anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorReference() + anchoredPosition; return new Vector3(p.x, p.y, m_localPosition.z); }
            set { anchoredPosition = (Vector2)value - AnchorReference(); m_localPosition.z = value.z; }
        }

        public override Quaternion localRotation { get { Drive(); return m_localRotation; } set { Drive(); m_localRotation = value; } }
        public override Vector3 localScale { get { Drive(); return m_localScale; } set { Drive(); m_localScale = value; } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = sizeDelta;
            delta[i] = size - ParentSize()[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        // Corners in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array or one shorter than four throws here. Unity logs an error and returns
            // without writing.
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        private Vector2 ParentSize() => m_parent is RectTransform p ? p.rect.size : Vector2.zero;

        // Where anchoredPosition is measured from, in the parent's local space.
        private Vector2 AnchorReference()
        {
            if (!(m_parent is RectTransform p)) return Vector2.zero;
            Rect parentRect = p.rect;
            Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return parentRect.position + Vector2.Scale(parentRect.size, anchor);
        }

        // A root overlay canvas covers the screen: its rect is the screen and its centre the screen centre.
        private void Drive()
        {
            Canvas canvas = null;
            if (m_gameObject != null) foreach (Component c in m_gameObject.m_components) if (c is Canvas found && !found.m_destroyed) { canvas = found; break; }
            if (canvas == null || canvas.renderMode != RenderMode.ScreenSpaceOverlay || !canvas.isRootCanvas) return;
            m_AnchorMin = m_AnchorMax = Vector2.zero;
            m_Pivot = new Vector2(0.5f, 0.5f);
            m_SizeDelta = new Vector2(Screen.width, Screen.height);
            m_AnchoredPosition = m_SizeDelta * 0.5f;
            m_localRotation = Quaternion.identity;
            m_localScale = Vector3.one;
        }

        internal override void CopyLocalFrom(Transform source)
        {
            if (!(source is RectTransform r)) { localPosition = source.localPosition; localRotation = source.localRotation; localScale = source.localScale; return; }
            base.CopyLocalFrom(source);
            m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_AnchoredPosition = r.m_AnchoredPosition; m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot;
        }
    }
}
