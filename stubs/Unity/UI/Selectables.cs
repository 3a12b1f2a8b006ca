// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle, Slider, InputField) and
// ScrollRect: they keep what the code sets; Button and Toggle answer a pointer click as Unity's do
// (onClick when interactable; Toggle flips isOn), a Slider follows a drag along its rectangle, and value changes invoke
// their events (saved calls, then listeners).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>Interactable and on an active, enabled object.</summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) _onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _value;
        private float _maxValue = 1f;

        public SliderEvent onValueChanged = new SliderEvent();

        public float maxValue { get { return _maxValue; } set { _maxValue = value; this.value = _value; } }

        /// <summary>Clamped to 0..maxValue, as Unity's; a change invokes onValueChanged.</summary>
        public float value
        {
            get { return _value; }
            set
            {
                float clamped = Mathf.Clamp(value, 0f, _maxValue);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        /// <summary>The value follows the pointer from the rectangle's left edge (0) to its right edge (maxValue).</summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            var camera = eventData.pressEventCamera;
            float left = camera != null ? camera.WorldToScreenPoint(corners[0]).x : corners[0].x;
            float right = camera != null ? camera.WorldToScreenPoint(corners[2]).x : corners[2].x;
            value = Mathf.InverseLerp(left, right, eventData.position.x) * _maxValue;
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text { get; set; } = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private float _verticalNormalizedPosition;

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public RectTransform content { get; set; }

        /// <summary>A change invokes onValueChanged with the normalized position.</summary>
        public float verticalNormalizedPosition
        {
            get { return _verticalNormalizedPosition; }
            set
            {
                if (value == _verticalNormalizedPosition) return;
                _verticalNormalizedPosition = value;
                onValueChanged.Invoke(new Vector2(0f, value));
            }
        }
    }
}
