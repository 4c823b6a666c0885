/*
 * Vector2 counterpart of the float axis base. Each frame, the first Update or Value read takes
 * GetRawValue, saves the old filtered value as PreviousValue, then stores UpdateFilteredValue's
 * result. LateUpdate clears the per-frame flag so the next frame recomputes.
 */
using General;
using UnityEngine;

namespace InputValvotix.UserInput
{
    public abstract class PositionInput : ValvotixMonoBehaviour
    {
        protected abstract Vector2 UpdateFilteredValue(Vector2 rawValue);
        protected abstract Vector2 GetRawValue();
        
        public Vector2 PreviousValue { get; private set; }
        public Vector2 Value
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
            PreviousValue = _filteredValue;
            _filteredValue = UpdateFilteredValue(_rawValue);
            _updatedInputThisFrame = true;
        }
        
        private Vector2 _filteredValue;
        private Vector2 _rawValue;
        /// <summary>
        /// True from the first computation in a frame until LateUpdate; repeated Value reads in
        /// between return the cached result.
        /// </summary>
        private bool _updatedInputThisFrame;
        
        private void Update()
        {
            UpdateInputIfNeeded();
        }

        private void LateUpdate()
        {
            _updatedInputThisFrame = false;
        }
    }
}
