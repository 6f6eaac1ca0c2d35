// Stands in for uGUI's interactive widgets (UnityEngine.UI): Selectable, Button, Toggle, ToggleGroup,
// Slider, InputField, Dropdown, ScrollRect. Setting a value from code fires its event
// (the *WithoutNotify variants don't); clicks arrive through ExecuteEvents; there is no drawing or input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// This stub plays no transitions: targetGraphic is only held, while Unity's Selectable tints
    /// or swaps it on hover, press, select and disable.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, ISelectHandler
    {
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        // interactable and not switched off by a CanvasGroup above it (as Unity's Selectable does)
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // This walk doesn't stop at a group that ignores its parents, as Unity's does, because
            // this stub's CanvasGroup has no such setting.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any mouse button selects here, while Unity's Selectable reacts only to the left
            // button and also skips objects whose navigation mode is None.
            if (IsActive() && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private ToggleGroup m_Group;
        private bool m_IsOn;
        /// <summary>
        /// This stub never shows or hides the checkmark graphic when isOn changes, while Unity's
        /// Toggle fades it in or out.
        /// </summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }
        public bool isOn { get => m_IsOn; set => Set(value); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.AllowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        private bool m_AllowSwitchOff;
        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        /// <summary>
        /// This stub has no public allowSwitchOff setter, unlike Unity, and the field is never
        /// assigned, so it stays false and a group always keeps one toggle on.
        /// </summary>
        internal bool AllowSwitchOff => m_AllowSwitchOff;

        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            for (var i = 0; i < m_Toggles.Count; i++)
            {
                if (m_Toggles[i] == toggle) continue;
                if (sendCallback) m_Toggles[i].isOn = false;
                else m_Toggles[i].SetIsOnWithoutNotify(false);
            }
        }

        internal void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        private void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var active = ActiveToggles().ToList();
            for (int i = 1; i < active.Count; i++) active[i].isOn = false;
        }

        internal bool AnyTogglesOn() => m_Toggles.Find(x => x.isOn) != null;
        private IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(x => x.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        /// <summary>
        /// This stub has no public wholeNumbers, unlike Unity, and the field is never set, so
        /// values are never rounded.
        /// </summary>
        private bool m_WholeNumbers;
        protected float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        /// <summary>
        /// This stub only stores the value, while Unity's Slider also moves its fill and handle
        /// rects.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        protected Graphic m_Placeholder;
        private ContentType m_ContentType = ContentType.Standard;
        private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        protected string m_Text = string.Empty;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                // This stub stores any string, while Unity's InputField setter also drops
                // characters its contentType rejects and cuts the text to the character limit.
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
        }

        // the placeholder shows while the field is empty
        public void ForceLabelUpdate() => UpdateLabel();
        protected void UpdateLabel() { if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text); }
    }

    /// <summary>
    /// This stub does not handle clicks or submits, while Unity's Dropdown opens its option list on
    /// them.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            private string m_Text;
            private Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int v, bool sendCallback = true)
        {
            if (Application.isPlaying && (v == m_Value || options.Count == 0)) return;
            // This stub clamps to 0 at the bottom, while Unity allows -1 when a placeholder is
            // set.
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        // no caption is wired in this stand-in (no caller sets one): nothing to refresh
        public void RefreshShownValue() { }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        // there is no drop-down list to draw
        public void Hide() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform m_Content;
        private RectTransform m_Viewport;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_Normalized = new Vector2(0f, 1f);
        private Vector2 m_Velocity;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // with no layout pass the content does not move: the scroll position is kept as set
        public Vector2 normalizedPosition
        {
            get => m_Normalized;
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalizedPosition(value, 1); }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Normalized[axis] == value) return;
            m_Normalized[axis] = value;
            // This stub fires the event at once with the stored value and leaves velocity alone,
            // while Unity moves the content, zeroes that axis's velocity and raises onValueChanged
            // later from LateUpdate.
            m_OnValueChanged.Invoke(m_Normalized);
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;
        /// <summary>
        /// This stub does nothing on a drag, while Unity's ScrollRect moves the content with the
        /// pointer and keeps inertia after release.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
