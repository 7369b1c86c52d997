// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, Slider, Scrollbar, InputField): values held, events raised.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    /// <summary>A control that may be interactable; the CanvasGroups above it can forbid interaction.</summary>
    public class Selectable : MonoBehaviour
    {
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;
        private SpriteState m_SpriteState;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }

        /// <summary>
        /// The target graphic as an Image. Unset, it is the Graphic on the same object, which is what the editor
        /// assigns when the control is added.
        /// </summary>
        public Image image
        {
            get
            {
                if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic as Image;
            }
            set { m_TargetGraphic = value; }
        }

        /// <summary>Its own flag, and no enabled CanvasGroup on or above it with interactable off.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllAllow(gameObject, g => g.interactable);

        internal bool Usable => isActiveAndEnabled && IsInteractable();
    }

    /// <summary>A Button as Unity's UI menu makes it: an Image on the same object is its target graphic.</summary>
    [RequireComponent(typeof(Image))]
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>A change raises onValueChanged with the new value.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        private float m_MinValue;
        private float m_MaxValue = 1;
        private float m_Value;

        /// <summary>Clamped to [0, 1].</summary>
        public float value { get { return m_Value; } set { Set(value); } }

        private void Set(float input)
        {
            var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
        }
    }

    public class Scrollbar : Selectable
    {
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        private string m_Text = "";
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        /// <summary>Null is stored as an empty string.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
            }
        }
    }
}
