/*
 * Lets the player step through a fixed list of values with increase and decrease buttons and shows
 * the selected entry's display name. Configure must run before the buttons are used or the current
 * value is read. It installs the list, then restores the index remembered for the variable type or
 * falls back to the given default. The index is stored per enum type in a static dictionary when
 * the component is destroyed, so it lasts for the running session across new instances but is not
 * written anywhere else.
 */
using System;
using System.Collections.Generic;
using General;
using General.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.General
{
    /// <summary>
    /// One selectable entry: the text shown in the value label and the number passed to listeners.
    /// </summary>
    public class VariableAdjustmentInfo
    {
        public string DisplayName;
        public float Value;
    }

    public class SavedVariableAdjustment : ValvotixMonoBehaviour
    {
        public enum UniqueVariableType
        {
            BikerBarrierSpeed,
            SlalomSpeed
        }

        private const string Prefix = "AdjustmentVariable";

        /// <summary>
        /// Keyed by the enum name. It stores list indices, not values, so a saved index applies to
        /// whatever list is configured next for that type.
        /// </summary>
        private static readonly Dictionary<string, int> SavedSettings = new Dictionary<string, int>();
        [SerializeField] private Button _decreaseButton;
        [SerializeField] private Button _increaseButton;

        private List<VariableAdjustmentInfo> _potentialValues;

        /// <summary>
        /// int.MinValue means no index has been set yet; HasIndex, DecreaseIndex and SaveIndex all
        /// depend on it being negative.
        /// </summary>
        private int _currentIndex = int.MinValue;
        [SerializeField] private Text _titleText;
        private UniqueVariableType _type;
        [SerializeField] private Text _valueText;

        public VariableAdjustmentInfo CurrentValueAdjustmentInfo
        {
            get
            {
                if (_potentialValues == null)
                    throw new Exception("Trying to get the speed before the range has been set!");

                // Reading before a valid index is set throws, because _currentIndex is still
                // negative.
                return _potentialValues[_currentIndex];
            }
        }

        public float CurrentValue => CurrentValueAdjustmentInfo.Value;

        /// <summary>
        /// Mathf.RoundToInt rounds halves to the even integer, so a value of 2.5 gives 2.
        /// </summary>
        public int CurrentValueInt => Mathf.RoundToInt(CurrentValue);
        public bool HasPotentialValues => _potentialValues != null && _potentialValues.Count > 0;
        public bool HasIndex => _currentIndex >= 0;

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check; only button
        /// presses raise it, never Configure.
        /// </summary>
        public event Action<float> OnVariableChanged = f => { };

        protected override void Awake()
        {
            base.Awake();

            _titleText.text = String.Empty;
            _increaseButton.onClick.AddListener(IncreaseIndex);
            _decreaseButton.onClick.AddListener(DecreaseIndex);
        }

        private void OnDestroy()
        {
            SaveIndex();
        }

        public void Configure(UniqueVariableType type, List<VariableAdjustmentInfo> potentialValues, int defaultIndex)
        {
            _type = type;
            _titleText.text = GetTitleText(type);
            SetVariableRange(potentialValues);

            // If a saved index does not fit the new list, SetIndex logs an error and keeps the
            // previous index, which on a first Configure is still unset.
            if (HasSavedSetting())
                LoadIndexFromSavedSettings();
            else
                SetIndex(defaultIndex);

            UpdateValueDisplay();
        }

        private string GetTitleText(UniqueVariableType type)
        {
            switch (type)
            {
                case UniqueVariableType.BikerBarrierSpeed:
                case UniqueVariableType.SlalomSpeed:
                    return "Speed";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private void SetVariableRange(List<VariableAdjustmentInfo> potentialValues)
        {
            if (potentialValues.Count == 0)
                throw new Exception("Trying to get the speed to an empty range!");

            _potentialValues = potentialValues;
        }

        private void IncreaseIndex()
        {
            if (_potentialValues.Count == 0)
                throw new Exception("Trying to change the speed before setting the range!");

            // HasIndex stops an unset index from stepping up. DecreaseIndex needs no such check,
            // because a negative index already fails its > 0 test.
            if (HasIndex && _currentIndex < _potentialValues.Count - 1)
            {
                SetIndex(_currentIndex + 1);
                // Listeners fire only when the index actually moved, so presses at either end of
                // the list are silent.
                OnVariableChanged(CurrentValue);
            }
        }

        private void DecreaseIndex()
        {
            if (_potentialValues.Count == 0)
                throw new Exception("Trying to change the speed before setting the range!");

            if (_currentIndex > 0)
            {
                SetIndex(_currentIndex - 1);
                OnVariableChanged(CurrentValue);
            }
        }

        private void UpdateValueDisplay()
        {
            if (HasIndex && HasPotentialValues)
                _valueText.text = _potentialValues[_currentIndex].DisplayName;
        }

        private void SetIndex(int i)
        {
            // Both bounds and emptiness are checked.
            if (_potentialValues.Count == 0 || i < 0 || i >= _potentialValues.Count)
            {
                Debug.LogErrorFormat("Invalid index: {0} for {1}, potential values: {2}", i, _type,
                    _potentialValues.Count);
                return;
            }

            _currentIndex = i;
            UpdateValueDisplay();
        }

        private bool HasSavedSetting()
        {
            var key = _type.ToString();
            return SavedSettings.ContainsKey(key);
        }

        private void LoadIndexFromSavedSettings()
        {
            // The fallback to 0 applies only if this is called without a saved entry, because
            // Configure checks HasSavedSetting first.
            var index = 0;
            var key = _type.ToString();
            if (SavedSettings.ContainsKey(key))
                index = SavedSettings[key];
            else
                Debug.LogErrorFormat("No saved setting for: {0}", key);

            SetIndex(index);
        }

        private void SaveIndex()
        {
            // Only a real index is saved: a component destroyed before Configure leaves the
            // dictionary untouched.
            if (_currentIndex >= 0)
            {
                var key = _type.ToString();
                SavedSettings[key] = _currentIndex;
            }
        }
    }
}
