/*
 * Raises Clicked only for a left click whose press landed on this object itself, not on a child
 * that took the press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    internal sealed class PanelClickCatcher : MonoBehaviour, IPointerClickHandler
    {
        public event Action Clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (eventData.pointerPress != gameObject) return;
            Clicked?.Invoke();
        }
    }
}
