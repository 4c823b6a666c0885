/*
 * Exposes the trunk lean angle from InputTrunkAngle as an axis reported as ±_maxAngle and smoothed
 * toward each new reading with a lerp. An optional slider shows the lerp factor and overrides it
 * on every filter pass, with its child text mirroring the value to two decimals.
 */
using General;
using General.Debugging;
using General.Globals;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Mathf;
using Sensor = InputValvotix.MoveNet.Sensor;

namespace InputValvotix.UserInput
{
    public class LateralLeanInput : AxisInput
    {
        [SerializeField] private float _lerpFactor = 5;
        [SerializeField] private float _maxAngle = 60;
        [SerializeField] private Slider _lerpSlider;
        
        /// <summary>
        /// These bounds are only reported; the filtered angle is not clamped to them.
        /// </summary>
        public override float Min => -_maxAngle;
        public override float Max => _maxAngle;
        
        protected override float GetRawValue()
        {
            return InputTrunkAngle.GetTrunkAngle();
        }

        protected override void Start()
        {
            base.Start();
            
            if (_lerpSlider != null)
            {
                _lerpSlider.value = _lerpFactor;
                _lerpSlider.GetComponentInChildren<TextMeshProUGUI>().text = _lerpFactor.ToString("f2");
            }
        }

        private float _prevRawTrunkAngleForFilter;
        protected override float UpdateFilteredValue(float rawValue)
        {
            float rawTrunkAngle;
            // Without an active pose, the last angle seen with one is held, starting at 0.
            if (Singleton<InputManager>.Instance.Sensor.HasActivePose)
            {
                rawTrunkAngle = GetRawValue();
                _prevRawTrunkAngleForFilter = rawTrunkAngle;
            }
            else
            {
                rawTrunkAngle = _prevRawTrunkAngleForFilter;
            }

            if (_lerpSlider != null)
            {
                _lerpFactor = _lerpSlider.value;
                _lerpSlider.GetComponentInChildren<TextMeshProUGUI>().text = _lerpFactor.ToString("f2");
            }

            if (!Mathf.Approximately(_lerpFactor, 0f))
            {
                // Unscaled time keeps smoothing running when timeScale changes; for example, a
                // factor of 5 at 50 fps gives t = 0.1.
                rawTrunkAngle = Mathf.Lerp(PreviousValue, rawTrunkAngle, Time.unscaledDeltaTime * _lerpFactor);
            }

            return rawTrunkAngle;
        }
    }
}
