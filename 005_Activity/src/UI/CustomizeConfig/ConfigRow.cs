/*
 * Shows one config in the customization menu as a row with its name, a difficulty slider with its
 * whole-number value label, and a config value text. Awake can force the slider range to 1..10,
 * then listens to the slider. SetDifficulty clamps a requested value to the slider's current
 * range, moves the slider and refreshes the label. A user drag only updates Difficulty and raises
 * OnSliderValueChanged.
 */
using System;
using Activity.Configs;
using General;
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CustomizeConfig
{
    // Attached to a GameObject that represents a row in the configuration menu.
    public class ConfigRow : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Slider _difficultySlider;
        [SerializeField]
        private Text _difficultyValueText;
        [SerializeField]
        private Text _configValueText;
        [SerializeField]
        private bool _enableAutoSetBoundsViaScript = true;

        public ConfigName ConfigName { get; private set; }

        /// <summary>
        /// Difficulty value silently bounded to the _difficultySlider bounds
        /// </summary>
        public int Difficulty { get; private set; }

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check; receives this
        /// row and the rounded difficulty.
        /// </summary>
        public event Action<ConfigRow, int> OnSliderValueChanged = (r,i) => { };

        protected override void Awake ()
        {
            base.Awake ();
            
            if (_enableAutoSetBoundsViaScript)
            {
                // The bounds are set before the listener below is attached, so any clamping of the
                // slider value caused by the new range raises no OnSliderValueChanged.
                SetDifficultySliderBounds (1, 10); // inclusive
            }
            
            _difficultySlider.onValueChanged.AddListener (OnDifficultySliderValueChanged_helper);
        }

        public void SetName (ConfigName configName)
        {
            ConfigName = configName;
            _nameText.text = configName.ToString ();
        }

        private void SetDifficultySliderBounds (int minValue, int maxValue)
        {
            _difficultySlider.minValue = minValue;
            _difficultySlider.maxValue = maxValue;
        }

        public void SetDifficulty (int difficulty)
        {
            // The slider bounds are floats, so they are rounded before clamping; with the default
            // 1..10 range a request of 12 becomes 10 and -3 becomes 1.
            int lowerBoundAsInt = (int) Mathf.Round (_difficultySlider.minValue);
            int upperBoundAsInt = (int) Mathf.Round (_difficultySlider.maxValue);
            difficulty = difficulty.Clamp(lowerBoundAsInt, upperBoundAsInt);
            
            // Assigning Slider.value fires onValueChanged when the value actually changes, so this
            // call can also raise OnSliderValueChanged through the handler below.
            _difficultySlider.value = difficulty;
            Difficulty = difficulty;
            SetDifficultyValueText (difficulty);
        }

        public void SetConfigValue (string value)
        {
            _configValueText.text = value;
        }

        private void SetDifficultyValueText (int difficulty)
        {
            _difficultyValueText.text = difficulty.ToString ();
        }

        private void OnDifficultySliderValueChanged_helper (float value)
        {
            // Fractional slider values are rounded to the nearest whole number, so 3.6 becomes 4.
            var difficultyAsInt = Mathf.RoundToInt (value);
            Difficulty = difficultyAsInt;
            OnSliderValueChanged (this, difficultyAsInt);
        }
    }
}
