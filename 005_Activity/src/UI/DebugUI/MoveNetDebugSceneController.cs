/*
 * A debug scene that shows the input sensor's FPS every frame. It also slides two markers
 * horizontally across the canvas. One marker follows the MoveNet pose detector's shift fraction,
 * and the other follows the skeleton's shoulder-center x. Awake applies the scene's sensor
 * settings, and the two public toggles flip the shifting and black-bar tracking options on the
 * InputManager.
 */
using System;
using General.Extensions;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using SceneControllers;
using TMPro;
using UnityEngine.UI;
namespace UI.DebugUI
{
    public class MoveNetDebugSceneController : MonoBehaviourSceneController
    {
        [UnityEngine.SerializeField] private TMP_Text _fpsText;
        [UnityEngine.SerializeField] private Image _shiftingCenter;
        [UnityEngine.SerializeField] private Image _shoulderCenter;
        [UnityEngine.SerializeField] private Image _shoulderCenterFiltered;

        protected override void Awake()
        {
            base.Awake();
            global::General.SensorRelatedSettings.SetSensorStateAndSettingsForCurrentScene();
        }

        private void Update()
        {
            _fpsText.text = $"MoveNet FPS:{Environment.NewLine}{Singleton<InputManager>.Instance.Sensor.FPS}";
            // The canvas width converts the normalized values below into local x offsets.
            var width = _shiftingCenter.canvas.GetComponent<UnityEngine.RectTransform>().rect.width;
            var moveNetSensor = Singleton<InputManager>.Instance.Sensor as MoveNetSensor;
            if (moveNetSensor != null)
            {
                var shiftNorm = moveNetSensor.poseDetect.ShiftFraction;
                // With a ShiftFraction of 0.25 and a width of 800, the marker moves to x = 200.
                _shiftingCenter.rectTransform.SetLocalPositionX(shiftNorm * width);
            }
            else
            {
                // When the sensor is not a MoveNetSensor, the marker is hidden; nothing in this
                // class shows it again.
                _shiftingCenter.gameObject.SetActive(false);
            }

            // The x coordinate is halved before scaling, so an x of 1 on an 800-wide canvas places
            // the marker at 400.
            var centerNorm = Singleton<InputManager>.Instance.Skeleton.GetShoulderCenterPosition().x / 2f;
            _shoulderCenter.rectTransform.SetLocalPositionX(centerNorm * width);
            // The filtered marker is switched off on every frame.
            _shoulderCenterFiltered.enabled = false;
        }

        public void ToggleShifting()
        {
            Singleton<InputManager>.Instance.TrackingImprovements.ShiftingEnabled = !Singleton<InputManager>.Instance.TrackingImprovements.ShiftingEnabled;
        }

        public void ToggleBlackBars()
        {
            Singleton<InputManager>.Instance.TrackingImprovements.BlackBarsEnabled = !Singleton<InputManager>.Instance.TrackingImprovements.BlackBarsEnabled;
        }
    }
}
