using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// The tree's own pointer. <paramref name="nodeAt"/> reports the node beneath a world point, or null when there is
    /// no node there; this component turns that into enter, exit and click events, and tracks which node is hovered.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [DisallowMultipleComponent]
    internal sealed class TreePointer :
        MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler,
        IPointerDownHandler, IPointerClickHandler
    {
        /// <summary>
        /// When hover moves straight from one node to another, NodeExit for the old one fires
        /// before NodeEnter for the new one.
        /// </summary>
        public event Action<string> NodeEnter;
        public event Action<string> NodeExit;

        /// <summary>
        /// A node that was both pressed and released on.
        /// </summary>
        public event Action<string> NodeClicked;
        public event Action EmptyClicked;

        private Func<Vector3, string> _nodeAt;
        private RectTransform _rt;

        private bool _inside;

        // The point, in this rect, of the last pointer event.
        private Vector2 _local;

        private string _hovered;

        // The node under the pointer when the left button went down.
        private string _pressed;

        /// <summary>
        /// The cast throws if this component is not on a RectTransform.
        /// </summary>
        private RectTransform Rt => _rt != null ? _rt : _rt = (RectTransform)transform;

        public void Init(Func<Vector3, string> nodeAt) => _nodeAt = nodeAt;

        // --- IPointerEnterHandler -------------------------------------------
        public void OnPointerEnter(PointerEventData eventData)
        {
            _inside = true;

            Take(eventData, eventData.enterEventCamera);
            Look();
        }

        // --- IPointerMoveHandler --------------------------------------------
        /// <summary>
        /// Updates the hovered node as the pointer moves; <see cref="LateUpdate"/> keeps it current while the pointer
        /// stays inside without moving.
        /// </summary>
        public void OnPointerMove(PointerEventData eventData)
        {
            Take(eventData, eventData.enterEventCamera);
            Look();
        }

        // --- IPointerExitHandler --------------------------------------------
        public void OnPointerExit(PointerEventData eventData)
        {
            _inside = false;
            Hover(null);
        }

        // --- IPointerDownHandler --------------------------------------------
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;

            Take(eventData, eventData.pressEventCamera);
            // Null when the press was on empty space, so an empty-to-empty click still matches
            // below.
            _pressed = At(_local);
        }

        // --- IPointerClickHandler -------------------------------------------
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;

            // Only a press and release on this object counts.
            if (eventData.pointerPress != gameObject) return;
            Take(eventData, eventData.pressEventCamera);

            var node = At(_local);
            // A press on one node and release on another, or on empty space, raises nothing.
            if (node != _pressed) return;

            if (node != null) NodeClicked?.Invoke(node);
            else EmptyClicked?.Invoke();
        }

        // Stores the pointer's position in this rect's local space.
        private void Take(PointerEventData eventData, Camera camera)
        {
            // When the point cannot be converted, the last good point is kept.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Rt, eventData.position, camera,
                    out var local))
                _local = local;
        }

        /// <summary>
        /// With execution order 1000 this runs after default-order scripts, so a tree moved or
        /// zoomed this frame is tested where it now is.
        /// </summary>
        private void LateUpdate()
        {
            if (_inside) Look();
        }

        /// <summary>
        /// Forgets the pointer state when the tree is hidden.
        /// </summary>
        private void OnDisable()
        {
            // Clears without raising NodeExit, so listeners get no exit for a node hovered when
            // the tree was hidden.
            _inside = false;
            _hovered = null;
            _pressed = null;
        }

        private void Look() => Hover(At(_local));

        /// <summary>
        /// The node lookup takes world points; with no lookup set every point is empty.
        /// </summary>
        private string At(Vector2 local) => _nodeAt?.Invoke(Rt.TransformPoint(local));

        private void Hover(string id)
        {
            // Ids compare by value, so the same node again raises nothing.
            if (id == _hovered) return;

            var previous = _hovered;
            _hovered = id;

            if (previous != null) NodeExit?.Invoke(previous);
            if (id != null) NodeEnter?.Invoke(id);
        }
    }
}
