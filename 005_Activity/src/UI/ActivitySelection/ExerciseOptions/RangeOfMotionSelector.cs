/*
 * Offers range of motion either as one standard choice that applies to both arms or, in advanced
 * mode, as a separate choice per arm, with a swap button between the two panels. ShowRomSelector
 * loads the saved values into _selectedRom and opens in standard mode. Swapping first stores what
 * the visible toggles show, so the other panel starts from the same choice. The RoM property reads
 * the live toggles of the active panel, while SetRoM and GetRoMToggle let other code drive or
 * query them.
 */
using General.Attributes;
using General.Globals;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.ActivitySelection.ExerciseOptions
{
    public class RangeOfMotionSelector : MonoBehaviour
    {
        #region Private Variables

        /// <summary>
        /// False means the standard panel is active. SetVisibleOptions is the only method that
        /// changes it.
        /// </summary>
        private bool _advancedOptionsEnabled = false;
        [SerializeField] private Button _menuSwapButton = default;

        /// <summary>
        /// Carries the choice from one panel to the other. The RoM property does not read it.
        /// </summary>
        private RangeOfMotionContainer _selectedRom = new RangeOfMotionContainer();

        [Header("Standard Options")]
        [SerializeField] private GameObject _standardSettingsRoot = default;
        [SerializeField] private Toggle _standardFullRomToggle = default;
        [SerializeField] private Toggle _standardLimitedRomToggle = default;

        [Header("Advanced Options")]
        [SerializeField] private GameObject _advancedSettingsRoot = default;
        [SerializeField] private RangeOfMotionImage _romImage;
        [SerializeField] private Toggle _advancedFullRomToggleLeft = default;
        [SerializeField] private Toggle _advancedLimitedRomToggleLeft = default;
        [SerializeField] private Toggle _advancedFullRomToggleRight = default;
        [SerializeField] private Toggle _advancedLimitedRomToggleRight = default;

        #endregion
        #region Public Properties

        public RangeOfMotionContainer RoM
        {
            get
            {
                RangeOfMotion resultLeft;
                RangeOfMotion resultRight;
                if (_advancedOptionsEnabled)
                {
                    // Only the full toggles are read, and a side whose full toggle is off counts
                    // as Limited. For example, left on and right off gives Left Full, Right
                    // Limited.
                    resultLeft =  (_advancedFullRomToggleLeft.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
                    resultRight = (_advancedFullRomToggleRight.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
                    return new RangeOfMotionContainer{Left = resultLeft, Right = resultRight};
                }
                else
                {
                    resultLeft = (_standardFullRomToggle.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
                    // Standard mode copies the single choice to both arms.
                    return new RangeOfMotionContainer{Left = resultLeft, Right = resultLeft};
                }
            }
        }

        #endregion
        #region MonoBehaviour

        void Start()
        {
            _menuSwapButton.onClick.AddListener(SwapOptionState);
            // Only the full toggles are watched, and the image redraws when either one flips.
            _advancedFullRomToggleLeft.onValueChanged.AddListener(UpdateAdvancedRomImage);
            _advancedFullRomToggleRight.onValueChanged.AddListener(UpdateAdvancedRomImage);
        }

        #endregion
        #region Public Methods

        public void ShowRomSelector()
        {
            // Reads UserSettings.RangeOfMotion, so each show replaces any earlier selector state.
            RangeOfMotionContainer savedRom = GlobalBehaviours.Global.UserSettings.RangeOfMotion;
            _selectedRom.Left = savedRom.Left;
            _selectedRom.Right = savedRom.Right;

            // Opens in standard mode even if advanced mode was used last time.
            SetVisibleOptions(false);
        }

        public void SetRoM(Side side, RangeOfMotion rom){
            // In standard mode the side argument is ignored and both arms get the value.
            if (!_advancedOptionsEnabled)
            {
                _selectedRom.Left = rom;
                _selectedRom.Right = rom;
                (rom == RangeOfMotion.Full ? _standardFullRomToggle : _standardLimitedRomToggle).isOn = true;
            }
            else
            {
                if (side == Side.Right)
                {
                    _selectedRom.Right = rom;
                    (rom == RangeOfMotion.Full ? _advancedFullRomToggleRight : _advancedLimitedRomToggleRight).isOn = true;
                }
                else
                {
                    _selectedRom.Left = rom;
                    (rom == RangeOfMotion.Full ? _advancedFullRomToggleLeft : _advancedLimitedRomToggleLeft).isOn = true;
                }
            
                // Only advanced mode shows the image, so only this branch redraws it.
                UpdateAdvancedRomImage(false);
            }
        }
        public Toggle GetRoMToggle(Side side){
            // Returns a full toggle. Standard mode has one toggle for both sides.
            if (!_advancedOptionsEnabled)
                return _standardFullRomToggle;
            
            return side == Side.Right ? _advancedFullRomToggleRight : _advancedFullRomToggleLeft;
        }

        #endregion
        #region Private Methods

        private void SwapOptionState()
        {
            // Stores the outgoing panel's toggles first, so the incoming panel shows the same
            // choice.
            if (_advancedOptionsEnabled)
            {
                _selectedRom.Left =  (_advancedFullRomToggleLeft.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
                _selectedRom.Right = (_advancedFullRomToggleRight.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
            }
            else
            {
                RangeOfMotion rom = (_standardFullRomToggle.isOn ? RangeOfMotion.Full : RangeOfMotion.Limited);
                _selectedRom.Left = rom;
                _selectedRom.Right = rom;
            }
            
            SetVisibleOptions(!_advancedOptionsEnabled);
        }

        private void SetVisibleOptions(bool advancedMode)
        {
            _advancedOptionsEnabled = advancedMode;

            _standardSettingsRoot.SetActive(!advancedMode);
            _advancedSettingsRoot.SetActive(advancedMode);

            if (!advancedMode)
            {
                // Standard mode can show only one value, chosen by AggregateRom: Full turns on the
                // full toggle, and anything else turns on the limited one.
                if (_selectedRom.AggregateRom == RangeOfMotion.Full)
                    _standardFullRomToggle.isOn = true;
                else
                    _standardLimitedRomToggle.isOn = true;
            }
            else
            {
                if (_selectedRom.Left == RangeOfMotion.Full)
                    _advancedFullRomToggleLeft.isOn = true;
                else
                    _advancedLimitedRomToggleLeft.isOn = true;

                if (_selectedRom.Right == RangeOfMotion.Full)
                    _advancedFullRomToggleRight.isOn = true;
                else
                    _advancedLimitedRomToggleRight.isOn = true;

                // Toggle listeners fire only when isOn actually changes, so this call draws the
                // image on entry even when nothing flipped.
                UpdateAdvancedRomImage();
            }

        }

        /// <summary>
        /// The bool argument is not read; it lets this method serve as a Toggle.onValueChanged
        /// listener. The image state comes from both full toggles.
        /// </summary>
        private void UpdateAdvancedRomImage(bool ignoreMe = false)
        {
            var fullLeft = _advancedFullRomToggleLeft.isOn;
            var fullRight = _advancedFullRomToggleRight.isOn;

            _romImage.UpdateAdvancedRomImage(fullLeft, fullRight);
        }

        #endregion
    }
}
