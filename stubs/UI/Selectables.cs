// Engine stand-in: UnityEngine.UI's selectables: Selectable (interactable, navigation, selection,
// the pointer/select/move handlers), Navigation, ColorBlock, SpriteState, Button (onClick from a
// click or submit), Slider (clamped value, onValueChanged) and ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = 0.1f,
                };
            }
        }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2 }

        internal static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;

        protected Selectable() { }

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable, and no canvas group above forbids it.</summary>
        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Allow(transform, true); }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { base.OnEnable(); s_Selectables.Add(this); }
        protected override void OnDisable() { s_Selectables.Remove(this); base.OnDisable(); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>The best interactable selectable in a world direction, from this one's rect
        /// edge: the nearest well-aligned rect centre.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (Selectable sel in s_Selectables)
            {
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                var rt = sel.transform as RectTransform;
                Vector3 center = rt != null ? (Vector3)rt.rect.center : Vector3.zero;
                Vector3 v = sel.transform.TransformPoint(center) - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; found = sel; }
            }
            return found;
        }
        static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, dir * 0.5f);
        }

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * dir);
            return null;
        }
        public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }
        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        // The engine's remaining handlers change only the look (transitions): nothing to keep here.
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        protected Button() { }

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [NonSerialized] SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider() { }

        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        bool Horizontal { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; } }
        bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        float StepSize { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

        /// <summary>A move along the slider's own axis steps its value (unless a non-automatic
        /// navigation has a neighbour there); other moves navigate.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            MoveDirection d = eventData.moveDir;
            bool along = Horizontal ? d == MoveDirection.Left || d == MoveDirection.Right : d == MoveDirection.Up || d == MoveDirection.Down;
            Selectable next = d == MoveDirection.Left ? FindSelectableOnLeft() : d == MoveDirection.Right ? FindSelectableOnRight() : d == MoveDirection.Up ? FindSelectableOnUp() : FindSelectableOnDown();
            if (!along || navigation.mode != Navigation.Mode.Automatic && next != null)
            {
                base.OnMove(eventData);
                return;
            }
            bool up = d == MoveDirection.Right || d == MoveDirection.Up;
            Set(value + (up != Reversed ? StepSize : -StepSize));
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] Vector2 m_NormalizedPosition;
        [SerializeField] Vector2 m_Velocity;
        [NonSerialized] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] bool m_Dragging;

        protected ScrollRect() { }

        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float horizontalNormalizedPosition { get { return m_NormalizedPosition.x; } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { SetNormalizedPosition(value, 1); } }

        RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        /// <summary>Keeps the position (0..1) and moves the content so that its hidden part is
        /// scrolled that far: 0 shows the content's left/bottom edge, 1 its right/top edge.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            value = Mathf.Clamp01(value);
            if (m_NormalizedPosition[axis] == value) return;
            Vector2 n = m_NormalizedPosition;
            n[axis] = value;
            m_NormalizedPosition = n;
            RectTransform view = ViewRect;
            if (m_Content != null && view != null)
            {
                var c = new Vector3[4];
                m_Content.GetWorldCorners(c);
                Vector3 cMin = view.InverseTransformPoint(c[0]), cMax = view.InverseTransformPoint(c[2]);
                Rect vr = view.rect;
                float hidden = (cMax[axis] - cMin[axis]) - vr.size[axis];
                if (hidden > 0f)
                {
                    Vector3 shift = Vector3.zero;
                    shift[axis] = (vr.min[axis] - value * hidden) - cMin[axis];
                    m_Content.position = view.TransformPoint(view.InverseTransformPoint(m_Content.position) + shift);
                }
            }
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Velocity = Vector2.zero;
            m_Dragging = true;
        }
        /// <summary>Moves the content with the pointer: a drag of the content's hidden length
        /// scrolls the whole way.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            RectTransform view = ViewRect;
            if (m_Content == null || view == null) return;
            Vector2 scale = view.lossyScale;
            Rect cr = m_Content.rect, vr = view.rect;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
                float hidden = cr.size[axis] - vr.size[axis];
                if (hidden <= 0f || scale[axis] == 0f) continue;
                SetNormalizedPosition(m_NormalizedPosition[axis] - eventData.delta[axis] / scale[axis] / hidden, axis);
            }
            if (Time.unscaledDeltaTime > 0f) m_Velocity = eventData.delta / Time.unscaledDeltaTime;
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }
    }
}
