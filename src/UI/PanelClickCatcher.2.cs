using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    ///     Reports left-clicks on empty space in the panel area.
    /// </summary>
    internal sealed class PanelClickCatcher : MonoBehaviour, IPointerClickHandler
    {
        public event Action Clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Raise the event only when the press landed on this object itself, not on a child
            // element.
            if (eventData.pointerPress != gameObject) return;
            Clicked?.Invoke();
        }
    }
} // end namespace
