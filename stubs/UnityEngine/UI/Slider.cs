// Stand-in for Unity's UI package (UnityEngine.UI): Slider, Scrollbar and ScrollRect, written from the callers in
// this repository. A value is kept within its range (and rounded for whole numbers); setting it fires
// onValueChanged when it changes, SetValueWithoutNotify does not. Nothing scrolls on screen.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;
        private float _value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set { _minValue = value; Set(_value, true); }
        }

        public float maxValue
        {
            get => _maxValue;
            set { _maxValue = value; Set(_value, true); }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set { _wholeNumbers = value; Set(_value, true); }
        }

        public virtual float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(_minValue, _maxValue) ? 0f : Mathf.InverseLerp(_minValue, _maxValue, value);
            set => this.value = Mathf.Lerp(_minValue, _maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            var clamped = Mathf.Clamp(input, Math.Min(_minValue, _maxValue), Math.Max(_minValue, _maxValue));
            if (_wholeNumbers) clamped = Mathf.Round(clamped);
            if (_value == clamped) return;
            _value = clamped;
            if (sendCallback) onValueChanged.Invoke(clamped);
        }
    }

    public class Scrollbar : Selectable
    {
        private float _value;

        /// <summary>Kept between 0 and 1.</summary>
        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp01(value);
        }
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        private float _verticalNormalizedPosition = 1f;

        public RectTransform content { get; set; }
        public Vector2 velocity { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;

        /// <summary>0 at the bottom to 1 at the top, kept between the two.</summary>
        public float verticalNormalizedPosition
        {
            get => _verticalNormalizedPosition;
            set => _verticalNormalizedPosition = Mathf.Clamp01(value);
        }

        public virtual void StopMovement() => velocity = Vector2.zero;
    }
}
