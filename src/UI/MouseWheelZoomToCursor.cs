/*
 * Scales a content rect inside a viewport, from wheel input or a factor the caller gives, while
 * keeping a chosen viewport-local point fixed on screen. Initialize must run first; until then
 * both rects are null and every zoom call returns early. OnScroll and ZoomAtCenter each turn their
 * input into a multiplying factor and pass it to ZoomAround, which clamps the new scale and moves
 * anchoredPosition so the pivot point stays put.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Zooms the content with the mouse wheel, keeping the point under the cursor in place.
    /// </summary>
    internal sealed class MouseWheelZoomToCursor : MonoBehaviour, IScrollHandler
    {
        private RectTransform _viewport;
        private RectTransform _content;

        public float MinScale { get; private set; }
        public float MaxScale { get; private set; }
        public float ZoomFactorPerStep { get; private set; }
        public float WheelDeadzone { get; private set; }

        public void Initialize(RectTransform viewport, RectTransform content, ScrollRect scrollRect = null,
            TalentUiLayout layout = null)
        {
            layout = layout ?? TalentUiLayout.Default;
            Initialize(viewport, content, scrollRect,
                layout.MinZoom, layout.MaxZoom, layout.ZoomFactorPerStep, layout.MouseWheelDeadzone);
        }

        public void Initialize(RectTransform viewport, RectTransform content, ScrollRect scrollRect,
            float minScale, float maxScale, float zoomFactorPerStep, float wheelDeadzone)
        {
            _viewport = viewport;
            _content = content;
            MinScale = minScale;
            MaxScale = maxScale;
            ZoomFactorPerStep = zoomFactorPerStep;
            WheelDeadzone = wheelDeadzone;

            // With the scroll rect's wheel sensitivity at zero, the wheel only zooms and no longer
            // also scrolls the content.
            if (scrollRect != null)
                scrollRect.scrollSensitivity = 0f;
        }

        public void SetScale(float scale)
        {
            if (_content == null) return;
            // The scale is clamped but the content is not moved, so it grows or shrinks around its
            // own pivot rather than around a chosen point.
            var s = Mathf.Clamp(scale, MinScale, MaxScale);
            _content.localScale = new Vector3(s, s, 1f);
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (_viewport == null || _content == null) return;

            var wheel = eventData.scrollDelta.y;
            if (Mathf.Abs(wheel) < WheelDeadzone) return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewport, eventData.position,
                eventData.pressEventCamera, out var local);
            // Each wheel event counts as one step, however large its delta: with ZoomFactorPerStep
            // 0.1, any upward scroll multiplies the scale by 1.1 and any downward scroll by 0.9.
            ZoomAround(wheel > 0f ? 1f + ZoomFactorPerStep : 1f - ZoomFactorPerStep, local);
        }

        public void ZoomAtCenter(float factor)
        {
            if (_viewport == null || _content == null) return;
            ZoomAround(factor, _viewport.rect.center);
        }

        private void ZoomAround(float factor, Vector2 pivotLocal)
        {
            // Only x is read, because every setter in this class writes the same value to x and y.
            var oldScale = _content.localScale.x;
            var scale = Mathf.Clamp(oldScale * factor, MinScale, MaxScale);
            // At a limit the clamped scale equals the current one, and returning here keeps the
            // position from drifting.
            if (Mathf.Approximately(scale, oldScale)) return;

            // For example, with the pivot at (100,0), anchoredPosition at (0,0) and the scale
            // going from 1 to 2, k is 2 and the new position is (100,0)+(-100,0)*2 = (-100,0), so
            // the content point under the pivot stays under it.
            var k = scale / oldScale;
            var pos = pivotLocal + (_content.anchoredPosition - pivotLocal) * k;

            _content.localScale = new Vector3(scale, scale, 1f);
            _content.anchoredPosition = pos;
        }
    }
}
