// Stand-in for Unity (UnityEngine.UI): lets the plug-in run here; not the engine. Selectables, buttons,
// input fields and scroll rects that act on the events the event system sends.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        public Navigation navigation = Navigation.defaultNavigation;
        /// <summary>
        /// Never read in this stub, so nothing is tinted, swapped or animated; Unity's Selectable
        /// applies the transition to targetGraphic each time its state changes.
        /// </summary>
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;

        // Interactable unless switched off here or by an enabled canvas group above.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Every canvas group up to the root is checked here; Unity's Selectable stops climbing
            // at a group with ignoreParentGroups set, so a group below that one can allow
            // interaction in Unity but not here.
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.enabled && !group.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    // Takes the keyboard while focused: Escape cancels back to the text it had, Enter submits a single line;
    // leaving focus raises onEndEdit.
    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private string m_OriginalText = string.Empty;
        private int m_CharacterLimit;
        private bool m_AllowInput;
        private Text m_TextComponent;
        private Graphic m_Placeholder;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public LineType lineType = LineType.SingleLine;
        public bool isFocused => m_AllowInput;
        public bool wasCanceled { get; private set; }

        public Text textComponent
        {
            get => m_TextComponent;
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set { m_Placeholder = value; UpdateLabel(); }
        }

        // Zero means no limit; text set later is cut to the limit.
        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Mathf.Max(0, value);
        }

        public string text
        {
            get => m_Text;
            set
            {
                string v = (value ?? string.Empty).Replace("\0", string.Empty);
                if (lineType == LineType.SingleLine) v = v.Replace("\n", string.Empty).Replace("\r", string.Empty);
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                if (v == m_Text) return;
                m_Text = v;
                UpdateLabel();
                onValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        /// <summary>
        /// Input is turned on at once here; Unity's InputField only sets a flag in
        /// ActivateInputField and turns input on in its next LateUpdate, and it also declines when
        /// the text component or its font is missing.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_AllowInput || !IsActive() || !IsInteractable()) return;
            m_OriginalText = m_Text;
            wasCanceled = false;
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (wasCanceled) text = m_OriginalText;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left && EventSystem.current != null
                && EventSystem.current.currentSelectedGameObject == gameObject)
                ActivateInputField();
        }

        protected override void OnDisable() => DeactivateInputField();

        protected virtual void LateUpdate()
        {
            // Only Escape and Enter are read while focused, so typing never changes text; Unity's
            // InputField inserts typed characters, moves the caret and raises onValueChanged as it
            // goes.
            if (!m_AllowInput) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                wasCanceled = true;
                DeactivateInputField();
            }
            else if (lineType != LineType.MultiLineNewline && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                DeactivateInputField();
        }
    }

    // Moves its content by pointer drags and wheel scrolls, keeps a clamped content inside the viewport and
    // lets released content glide on with decaying velocity.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [RequireComponent(typeof(RectTransform))]
    public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private bool m_Dragging;
        private Vector2 m_PointerStart;
        private Vector2 m_ContentStart;
        private Vector2 m_PrevPosition;

        private RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        // The viewport's rect and the content's bounds in viewport space; a content smaller than the viewport
        // counts as viewport-sized, placed by its pivot.
        private void GetBounds(out Rect view, out Rect bounds)
        {
            view = viewRect.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector2 p = viewRect.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = view.size[axis] - (max[axis] - min[axis]);
                if (excess <= 0f) continue;
                min[axis] -= excess * content.pivot[axis];
                max[axis] += excess * (1f - content.pivot[axis]);
            }
            bounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        // How far the content must move so that, after moving by delta, it covers the viewport.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            GetBounds(out Rect view, out Rect bounds);
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? horizontal : vertical)) continue;
                float min = bounds.min[axis] + delta[axis], max = bounds.max[axis] + delta[axis];
                if (min > view.min[axis] + 0.001f) offset[axis] = view.min[axis] - min;
                else if (max < view.max[axis] - 0.001f) offset[axis] = view.max[axis] - max;
            }
            return offset;
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position != content.anchoredPosition) content.anchoredPosition = position;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        private float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0f || Mathf.Approximately(hidden, 0f)) return view.min[axis] > bounds.min[axis] ? 1f : 0f;
            return (view.min[axis] - bounds.min[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            float shift = view.min[axis] - value * hidden - bounds.min[axis];
            // Viewport units to content-parent units.
            Vector2 world = viewRect.TransformVector(new Vector3(axis == 0 ? shift : 0f, axis == 1 ? shift : 0f, 0f));
            Vector2 parentShift = content.parent != null ? (Vector2)content.parent.InverseTransformVector(world) : world;
            Vector2 position = content.anchoredPosition + parentShift;
            if (Mathf.Abs(position[axis] - content.anchoredPosition[axis]) > 0.01f)
            {
                content.anchoredPosition = position;
                velocity[axis] = 0f;
            }
        }

        public void StopMovement() => velocity = Vector2.zero;

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) velocity = Vector2.zero;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStart);
            m_ContentStart = content.anchoredPosition;
            m_Dragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor)) return;
            Vector2 position = m_ContentStart + (cursor - m_PointerStart);
            // Elastic content is clamped while dragged, just as Clamped content is; Unity lets
            // elastic content overshoot the viewport edge by a rubber-band distance that shrinks
            // as the pull grows, then springs it back in LateUpdate.
            if (movementType != MovementType.Unrestricted) position += CalculateOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        // Wheel up shows what lies above; a single scrolling axis takes the wheel's larger component.
        public void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            Vector2 position = content.anchoredPosition + delta * scrollSensitivity;
            if (movementType == MovementType.Clamped) position += CalculateOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || velocity != Vector2.zero))
            {
                Vector2 position = content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (movementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = velocity[axis];
                        position[axis] = Mathf.SmoothDamp(content.anchoredPosition[axis], content.anchoredPosition[axis] + offset[axis], ref speed, elasticity, Mathf.Infinity, dt);
                        velocity[axis] = Mathf.Abs(speed) < 1f ? 0f : speed;
                    }
                    else if (inertia)
                    {
                        velocity[axis] *= Mathf.Pow(decelerationRate, dt);
                        if (Mathf.Abs(velocity[axis]) < 1f) velocity[axis] = 0f;
                        position[axis] += velocity[axis] * dt;
                    }
                    else velocity[axis] = 0f;
                }
                if (movementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - content.anchoredPosition);
                    position += offset;
                    if (offset.x != 0f) velocity.x = 0f;
                    if (offset.y != 0f) velocity.y = 0f;
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && inertia && dt > 0f)
                velocity = Vector2.Lerp(velocity, (content.anchoredPosition - m_PrevPosition) / dt, dt * 10f);
            // onValueChanged fires only when the content has moved; Unity's ScrollRect also raises
            // it when the viewport bounds or the content bounds change.
            if (content.anchoredPosition != m_PrevPosition)
            {
                m_PrevPosition = content.anchoredPosition;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
