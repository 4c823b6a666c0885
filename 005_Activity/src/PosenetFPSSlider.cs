/*
 * Drives the pose sensor's debug frame-rate setting from a UI slider, mapping each rounded slider
 * step to a fixed value passed to the sensor.
 */
using General;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.UI;

public class PosenetFPSSlider : MonoBehaviour
{

    #region Properties
    private Sensor MoveNetSensor { get; set; }
    #endregion

    #region Inspector Refs

    [SerializeField]
    private Slider _slider;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        // Set before the listener is added, so starting at the maximum sends nothing to the
        // sensor.
        _slider.value = _slider.maxValue;
        _slider.onValueChanged.AddListener(OnSliderValueChanged);
        // Sensor is cached once here, so the input manager must exist by Awake.
        MoveNetSensor = Singleton<InputManager>.Instance.Sensor;
    }

    #endregion

    #region Private Methods

    private void OnSliderValueChanged(float value)
    {
        // Rounding maps 1.4 to step 1 and 1.6 to step 2; steps outside 1 to 4 fall to default and
        // leave the sensor unchanged.
        switch (Mathf.RoundToInt(value))
        {
            case 1:
                Debug.LogWarning("Changed slider for Movenet FPS (slowest)");
                MoveNetSensor.ToggleDebugSensorFPS(12);
                break;
            case 2:
                Debug.LogWarning("Changed slider for Movenet FPS  (slower)");
                MoveNetSensor.ToggleDebugSensorFPS(6);
                break;
            case 3:
                Debug.LogWarning("Changed slider for Movenet FPS  (slow)");
                MoveNetSensor.ToggleDebugSensorFPS(3);
                break;
            case 4:
                Debug.LogWarning("Changed slider for Movenet FPS  FPS");
                MoveNetSensor.ToggleDebugSensorFPS(0);
                break;
            default:
                break;
        }
    }

    #endregion

}
