using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// Reports a left click on this object with its screen position.
    /// </summary>
    internal sealed class RowClicks : MonoBehaviour, IPointerClickHandler
    {
        public Action<Vector2> Click;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored; the position passed on is the event's screen
            // position.
            if (eventData.button == PointerEventData.InputButton.Left)
                Click?.Invoke(eventData.position);
        }
    }
}
