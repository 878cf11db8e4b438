/*
 * Scales a content RectTransform when the mouse wheel turns, then moves it so the content point
 * under the cursor stays put. Initialize must run first, since until both rect transforms are set
 * the scroll and zoom calls do nothing. Wheel input and ZoomAtCenter both go through ZoomAround,
 * while SetScale sets a clamped scale without moving the content.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    ///     Mouse-wheel zoom anchored to the cursor position, so the point under
    ///     the mouse stays under it. The content's new anchored position is
    ///     p + (c - p) * (s'/s) for pointer-local p and anchored position c.
    /// </summary>
    internal sealed class MouseWheelZoomToCursor : MonoBehaviour, IScrollHandler
    {
        RectTransform _viewport;
        RectTransform _content;

        public float MinScale { get; private set; }
        public float MaxScale { get; private set; }
        public float ZoomFactorPerStep { get; private set; }
        public float WheelDeadzone { get; private set; }

        public void Initialize(RectTransform viewport, RectTransform content, ScrollRect scrollRect = null,
            TalentUiLayout layout = null)
        {
            layout = layout ?? TalentUiLayout.Default;
            Initialize(viewport, content, scrollRect, layout.MinZoom, layout.MaxZoom, layout.ZoomFactorPerStep,
                layout.MouseWheelDeadzone);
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

            // Setting the ScrollRect's scroll sensitivity to zero stops the wheel from also
            // panning the content while it zooms.
            if (scrollRect != null)
                scrollRect.scrollSensitivity = 0f;
        }

        public void SetScale(float scale)
        {
            if (_content == null) return;

            // Unlike ZoomAround, this leaves anchoredPosition alone, so the content scales about
            // its own pivot.
            float clamped = Mathf.Clamp(scale, MinScale, MaxScale);
            _content.localScale = new Vector3(clamped, clamped, 1f);
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (_viewport == null || _content == null) return;

            float scrollY = eventData.scrollDelta.y;
            // Each event that passes the deadzone counts as exactly one step, whatever its size:
            // with a step of 0.1, any positive delta gives a factor of 1.1 and any negative delta
            // gives 0.9.
            if (Mathf.Abs(scrollY) < WheelDeadzone) return;

            Vector2 pivotLocal;
            // Converts the pointer's screen position into viewport-local coordinates, which serve
            // as the zoom pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewport, eventData.position,
                eventData.pressEventCamera, out pivotLocal);

            ZoomAround(scrollY > 0f ? 1f + ZoomFactorPerStep : 1f - ZoomFactorPerStep, pivotLocal);
        }

        /// <summary>Zooms about the viewport center.</summary>
        public void ZoomAtCenter(float factor)
        {
            if (_viewport == null || _content == null) return;
            ZoomAround(factor, _viewport.rect.center);
        }

        void ZoomAround(float factor, Vector2 pivotLocal)
        {
            float oldScale = _content.localScale.x;
            // Only the x scale is read, because every setter here keeps the scale uniform. Near a
            // limit the factor is applied only in part: scale 1.9 times 1.1 with a maximum of 2
            // gives 2.
            float newScale = Mathf.Clamp(oldScale * factor, MinScale, MaxScale);
            // If the scale is already at a limit, it does not change, so the position is left as
            // it is.
            if (Mathf.Approximately(newScale, oldScale)) return;

            // Keep the content point under pivotLocal fixed: the new position
            // is p + (c - p) * (s'/s).
            float ratio = newScale / oldScale;
            Vector2 relative = _content.anchoredPosition - pivotLocal;

            _content.localScale = new Vector3(newScale, newScale, 1f);
            // For example, with pivot (100,0), position (0,0) and scale going from 1 to 2,
            // relative is (-100,0) and the new position is (-100,0).
            _content.anchoredPosition = pivotLocal + relative * ratio;
        }
    }
} // end namespace
