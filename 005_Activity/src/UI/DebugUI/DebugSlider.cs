/*
 * Wraps the Slider on the same GameObject, shows its value with two decimals, and re-raises every
 * change as OnValueChanged.
 */
using System;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DebugUI
{
    public class DebugSlider : ValvotixMonoBehaviour
    {
        public float Value
        {
            get => _slider.value;
            set => _slider.value = value;
        }

        private Slider _slider;
        [SerializeField]
        private Text _valueText;

        protected override void Awake ()
        {
            base.Awake ();

            _slider = GetComponent<Slider> ();
            _slider.onValueChanged.AddListener (OnSliderValueChanged);

            // Runs once at startup so the label shows the starting value, for example 0.5 as
            // "0.50", and current listeners receive it.
            OnSliderValueChanged (Value);
        }

        private void OnSliderValueChanged (float value)
        {
            _valueText.text = value.ToString ("F2");
            OnValueChanged (Value);
        }

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action<float> OnValueChanged = f => { };
    }
}
