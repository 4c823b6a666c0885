/*
 * Provides a float axis that is computed at most once per frame. The first Update or Value read in
 * a frame calls GetRawValue, moves the old filtered value into PreviousValue and stores the
 * subclass's UpdateFilteredValue result. LateUpdate then clears the flag so the next frame
 * recomputes. Subclasses supply the raw reading, the filter and Min/Max, and the debug overlay
 * prints Value.
 */
using General.Debugging;
using UnityEngine;

namespace InputValvotix.UserInput
{
    public abstract class AxisInput : UserInput
    {
        public abstract float Min { get; }
        public abstract float Max { get; }
        
        protected abstract float UpdateFilteredValue(float rawValue);
        protected abstract float GetRawValue();
        
        public float PreviousValue { get; private set; }
        public float Value
        {
            get
            {
                UpdateInputIfNeeded();
                return _filteredValue;
            }
        }
        
        private void UpdateInputIfNeeded()
        {
            if (_updatedInputThisFrame)
            {
                return;
            }
            
            _rawValue = GetRawValue();
            // Set before filtering so subclasses can smooth from the last frame's output.
            PreviousValue = _filteredValue;
            _filteredValue = UpdateFilteredValue(_rawValue);
            _updatedInputThisFrame = true;
        }
        
        private float _filteredValue;
        private float _rawValue;
        private bool _updatedInputThisFrame;
        
        private void Update()
        {
            UpdateInputIfNeeded();
        }

        private void LateUpdate()
        {
            _updatedInputThisFrame = false;
        }
        
        protected override void OnDebug()
        {
            DebugToScreen.OnGUIWatchLog($"AxisInput: {Value:F2}");
        }
    }
}
