using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Hard-clips whatever renders below it, and any extra subtrees handed to it, to its own rectangle,
    /// and accepts raycasts only inside that rectangle.
    /// </summary>
    [DisallowMultipleComponent]
    internal sealed class TreeViewportClip : MonoBehaviour, ICanvasRaycastFilter
    {
        readonly List<CanvasRenderer> _renderers = new List<CanvasRenderer>();
        readonly List<Transform> _alsoClipped = new List<Transform>();
        readonly Vector3[] _corners = new Vector3[4];
        Vector2Int _softness;
        RectTransform _rt;
        bool _pending = true;                   // my own rect: force it true after layout changes
        /// <summary>
        /// How many more applies also cover the extra subtrees.
        /// </summary>
        int _alsoPending;

        RectTransform Rt => _rt != null ? _rt : (_rt = (RectTransform)transform);

        /// <summary>Sets the softness of the clip edge.</summary>
        public void Init(int softness)
        {
            _softness = new Vector2Int(softness, softness);
            _pending = true;
        }

        /// <summary>Reapplies the clip to this subtree on the next frame.</summary>
        public void Invalidate() => _pending = true;

        /// <summary>
        /// Clips another subtree to this rectangle as well, and lets raycasts reach it only inside this rectangle.
        /// </summary>
        public void AlsoClip(Transform root)
        {
            if (root == null || _alsoClipped.Contains(root)) return;
            _alsoClipped.Add(root);
            var filter = root.GetComponent<ViewportRaycastFilter>();
            if (filter == null) filter = root.gameObject.AddComponent<ViewportRaycastFilter>();
            filter.Viewport = this;
            _alsoPending = 1;
        }

        /// <summary>Reapplies the clip to the extra subtrees over the next two applies.</summary>
        public void InvalidateAlso() => _alsoPending = 2;

        void OnEnable() => _pending = true;
        void OnRectTransformDimensionsChange() => _pending = true;

        void LateUpdate()
        {
            // Without a canvas above, nothing is applied and it is retried on the next frame.
            if (!_pending && _alsoPending == 0)
                return;
            // When only the extra subtrees are pending, this subtree is not reclipped.
            if (!Apply(_pending))
                return;
            _pending = false;
            // InvalidateAlso's 2 yields applies on two consecutive successful frames.
            if (_alsoPending > 0) _alsoPending--;
        }

        bool Apply(bool tree)
        {
            // Also finds a Canvas on this object itself.
            var canvas = GetComponentInParent<Canvas>();
            if (canvas == null)
                return false;

            // The rect is expressed in the root canvas's local space.
            var clipSpace = canvas.rootCanvas.transform;
            Rt.GetWorldCorners(_corners);
            var bl = clipSpace.InverseTransformPoint(_corners[0]);
            var tr = clipSpace.InverseTransformPoint(_corners[2]);
            // Corners 0 and 2 are bottom-left and top-right.
            var rect = new Rect(bl.x, bl.y, tr.x - bl.x, tr.y - bl.y);
            if (tree) Clip(transform, rect);
            foreach (var also in _alsoClipped)
                if (also != null) Clip(also, rect);
            return true;
        }

        void Clip(Transform below, Rect rect)
        {
            // Includes inactive children. Renderers created after an apply stay unclipped until
            // the next invalidate.
            below.GetComponentsInChildren(true, _renderers);
            foreach (var r in _renderers)
            {
                r.EnableRectClipping(rect);
                r.clippingSoftness = _softness;
            }
            _renderers.Clear();
        }

        // Only clicks strictly over this rectangle reach nodes below it.
        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => RectTransformUtility.RectangleContainsScreenPoint(Rt, screenPoint, eventCamera);
    }

    /// <summary>
    /// Lets raycasts reach an extra clipped subtree only inside its viewport's rectangle.
    /// </summary>
    internal sealed class ViewportRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        public TreeViewportClip Viewport;

        /// <summary>
        /// Without a viewport every point is accepted.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => Viewport == null || Viewport.IsRaycastLocationValid(screenPoint, eventCamera);
    }

    /// <summary>
    /// An invisible graphic that draws nothing and only receives raycasts.
    /// </summary>
    internal sealed class RaycastSurface : Graphic
    {
        /// <summary>
        /// Draws nothing; the graphic still takes raycasts over its rect.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
