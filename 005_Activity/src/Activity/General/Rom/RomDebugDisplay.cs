/*
 * Debug view for one side's range-of-motion calibration. SetUp picks the left or right
 * RomCalibration, fills the text fields and subscribes to its changes. Each change redraws every
 * field at its base values, then shows the change amount and an increase, decrease or default
 * color on the arc and on the location that changed. A location whose arc bound is above the
 * current arc value is drawn in the disabled color.
 */
using General.Extensions;
using General.Globals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.General.Rom
{
    public class RomDebugDisplay : MonoBehaviour
    {
        private RomManager _romManager;
        private Side _side;
        private RomCalibration _romCalibration;

        [SerializeField] private TMP_Text _sideText;
        private const string SideTextFormat = "{0} ({1})";

        [SerializeField] private TMP_Text _arcText;
        private const string ArcTextFormat = "Arc: {0:0.00} ({1:0.000})";

        [SerializeField] private TMP_Text _lowerText;
        private const string LowerTextFormat = "Lower: {0:0.00} ({1:0.000})";

        [SerializeField] private TMP_Text _midText;
        private const string MidTextFormat = "Middle: {0:0.00} ({1:0.000})";

        [SerializeField] private TMP_Text _upperText;
        private const string UpperTextFormat = "Upper: {0:0.00} ({1:0.000})";

        [SerializeField] private TMP_Text _crossText;
        private const string CrossTextFormat = "Cross: {0:0.00} ({1:0.000})";

        [SerializeField] private Button _resetButton;

        [SerializeField] private Color _defaultColor;
        [SerializeField] private Color _disabledColor;
        [SerializeField] private Color _increaseColor;
        [SerializeField] private Color _decreaseColor;

        public void SetUp(Side side, RomManager romManager)
        {
            _side = side;
            _romManager = romManager;
            // SetUp has to run first, because every other method reads _romCalibration or
            // _romManager.
            _romCalibration = side == Side.Left ? romManager.LeftRom : romManager.RightRom;

            _sideText.text = string.Format(SideTextFormat, side, _romCalibration.RangeOfMotion);
            
            _resetButton.onClick.AddListener(Reset);

            _romCalibration.OnCalibrationChanged += SetChangedValues;
            SetBaseValueDisplays();
        }

        private void Reset()
        {
            // The current range of motion is passed back so it is kept. The side's calibration is
            // then read again and subscribed to, so the display follows whatever object the
            // manager now holds.
            _romManager.Reset(_side, _romCalibration.RangeOfMotion);

            _romCalibration = _side == Side.Left ? _romManager.LeftRom : _romManager.RightRom;
            _romCalibration.OnCalibrationChanged += SetChangedValues;
            
            SetBaseValueDisplays();
        }

        private void SetBaseValueDisplays()
        {
            // The bracketed change is 0 here, so each field reads with "(0.000)".
            _arcText.text = string.Format(ArcTextFormat, _romCalibration.Arc.Value, 0);
            _arcText.color = _defaultColor;

            _lowerText.text = string.Format(LowerTextFormat, _romCalibration.GetRomValue(RomLocation.Lower), 0);
            _lowerText.color = GetColorForRom(RomLocation.Lower, 0);

            _midText.text = string.Format(MidTextFormat, _romCalibration.GetRomValue(RomLocation.Middle), 0);
            _midText.color = GetColorForRom(RomLocation.Middle, 0);

            _upperText.text = string.Format(UpperTextFormat, _romCalibration.GetRomValue(RomLocation.Upper), 0);
            _upperText.color = GetColorForRom(RomLocation.Upper, 0);

            _crossText.text = string.Format(CrossTextFormat, _romCalibration.GetRomValue(RomLocation.Cross), 0);
            _crossText.color = GetColorForRom(RomLocation.Cross, 0);
        }

        private void SetChangedValues(float arcChange, RomLocation changeLocation, float romChange)
        {
            // Redrawing the base first clears the amount and color left by the previous change, so
            // only the latest one stays highlighted.
            SetBaseValueDisplays();
            _arcText.text = string.Format(ArcTextFormat, _romCalibration.Arc.Value, arcChange);
            Color color = arcChange >= 0 ? _increaseColor : _decreaseColor;
            // This overrides the sign test, because a change of 0 would otherwise take the
            // increase color.
            if (Mathf.Approximately(arcChange, 0))
            {
                color = _defaultColor;
            }

            _arcText.color = color;

            float currentRomValue = _romCalibration.GetRomValue(changeLocation);
            // Only the changed location's field shows the amount; any other enum value leaves all
            // four fields at base.
            switch (changeLocation)
            {
                case RomLocation.Lower:
                    _lowerText.text = string.Format(LowerTextFormat, currentRomValue, romChange);
                    _lowerText.color = GetColorForRom(RomLocation.Lower, romChange);
                    break;
                case RomLocation.Middle:
                    _midText.text = string.Format(MidTextFormat, currentRomValue, romChange);
                    _midText.color = GetColorForRom(RomLocation.Middle, romChange);
                    break;
                case RomLocation.Upper:
                    _upperText.text = string.Format(UpperTextFormat, currentRomValue, romChange);
                    _upperText.color = GetColorForRom(RomLocation.Upper, romChange);
                    break;
                case RomLocation.Cross:
                    _crossText.text = string.Format(CrossTextFormat, currentRomValue, romChange);
                    _crossText.color = GetColorForRom(RomLocation.Cross, romChange);
                    break;
            }
        }
        
        private Color GetColorForRom(RomLocation romLocation, float change)
        {
            float arcMag = _romCalibration.Arc.Value;
            float boundary = 0;
            // Lower uses a bound of 0 and is never disabled. Any other location looks up the arc
            // bound of the enum value one below it.
            if (romLocation != RomLocation.Lower)
            {
                romLocation = romLocation - 1;
                boundary = RomCalibration.GetArcBoundForRomLocation(romLocation);
            }

            // For example, an arc value of 0.3 against a bound of 0.5 shows the disabled color
            // whatever the change is.
            if (arcMag < boundary)
            {
                return _disabledColor;
            }

            Color color = _defaultColor;
            // An exact zero keeps the default color here, with no Approximately tolerance as the
            // arc uses.
            if (change > 0)
            {
                color = _increaseColor;
            }
            else if (change < 0)
            {
                color = _decreaseColor;
            }

            return color;
        }
    }
}
