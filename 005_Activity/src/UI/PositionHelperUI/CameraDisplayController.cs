/*
 * Shows the live camera feed from the input manager's sensor in a RawImage and overlays two black
 * bars whose widths follow the tracking limits. Start picks one path by sensor type. A MoveNet
 * sensor gets a mirrored image and its texture assigned once it reports Connected. Otherwise the
 * RawImage is handed to BrowserSensorBrowserSizeChanger after connection. Update does nothing
 * until SetCameraFrame has set _initialized, then eases each bar toward its target width.
 */
using System.Collections;
using General;
using General.Attributes;
using General.Extensions;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using TensorFlowLite;
using UI.BrowserSensorUI;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.PositionHelperUI
{
    public class CameraDisplayController : ValvotixMonoBehaviour
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private Image _blackBarLeft;
        [SerializeField] private Image _blackBarRight;

        [GetComponent] private AspectRatioFitter _aspectRatioFitter;

        private bool _initialized;
        private bool _isMoveNet;

        private const float BlackBarSmoothTime = 0.2f;
        private float _leftBarWidth;
        private float _leftBarVelocity;
        private float _rightBarWidth;
        private float _rightBarVelocity;

        protected override void Start()
        {
            base.Start();

            // Bars stay hidden until Update reads the tracking settings and enables them.
            _blackBarLeft.enabled = false;
            _blackBarRight.enabled = false;

            // The sensor type is checked once here, so the chosen path stays fixed for this
            // component's lifetime.
            _isMoveNet = Globals.Singleton<InputManager>.Instance.Sensor is MoveNetSensor;
            if (_isMoveNet)
            {
                StartCoroutine(CopyMoveNetTextureAtStart());
                // Matching the fitter to the sensor's target aspect ratio keeps the feed from
                // stretching.
                _aspectRatioFitter.aspectRatio = Globals.Singleton<InputManager>.Instance.Sensor.TargetAspectRatio;
            }
            else if (Globals.Singleton<InputManager>.Instance.BrowserSensorManager == null)
            {
                Debug.LogWarning("Null BrowserSensorManager?");
            }
            else
            {
                StartCoroutine(CopyBrowserTextureAtStart());
            }
        }

        private void Update()
        {
            if (!_initialized)
            {
                return;
            }

            // With no tracking improvements the bars keep whatever enabled state and width they
            // last had.
            if (Globals.Singleton<InputManager>.Instance.TrackingImprovements == null)
            {
                return;
            }
                
            TrackingFractionSettings settings = Globals.Singleton<InputManager>.Instance.TrackingImprovements.Settings;
                
            _blackBarLeft.enabled = settings.LeftEnabled;
            _blackBarRight.enabled = settings.RightEnabled;
                
            // Animate the black bar. Use max width because raw image's width changes based on aspect ratio.
            float maxWidth = _rawImage.rectTransform.rect.width;
            // For example, LeftLimitFraction 0.25 on an 800-pixel-wide image gives a 200-pixel
            // left bar.
            float leftTargetWidth = settings.LeftLimitFraction * maxWidth;

            // SmoothDamp has no speed cap and uses unscaled time, so the bars still animate when
            // the time scale is zero.
            _leftBarWidth = Mathf.SmoothDamp(_leftBarWidth, leftTargetWidth, ref _leftBarVelocity, BlackBarSmoothTime, 
                    float.PositiveInfinity, Time.unscaledDeltaTime);
            _blackBarLeft.rectTransform.SetWidth(_leftBarWidth);
                
            // Right bar
            float rightTargetWidth = (1f - settings.RightLimitFraction) * maxWidth;

            // The right limit is measured from the left edge, so the bar covers the rest:
            // RightLimitFraction 0.75 on 800 pixels gives (1 − 0.75) × 800 = 200.
            _rightBarWidth = Mathf.SmoothDamp(_rightBarWidth, rightTargetWidth, ref _rightBarVelocity, BlackBarSmoothTime,
                float.PositiveInfinity, Time.unscaledDeltaTime);
            _blackBarRight.rectTransform.SetWidth(_rightBarWidth);
        }

        private void SetCameraFrame(Texture frame)
        {
            _rawImage.texture = frame;
            _initialized = true;
        }

        /// <summary>
        /// The negative x scale mirrors the display before waiting, so the first frame shown is
        /// already flipped.
        /// </summary>
        private IEnumerator CopyMoveNetTextureAtStart()
        {
            // MoveNet gives back a flipped texture.
            _rawImage.GetComponentInParent<RectTransform>().transform.localScale = new Vector3(-1f, 1f, 1f);
                
            // The texture is read only after the sensor reports Connected.
            yield return new WaitUntil(() => Globals.Singleton<InputManager>.Instance.Sensor.Status == Sensor.SensorStatus.Connected);
            Texture inputTexture = Globals.Singleton<InputManager>.Instance.Sensor.GetCameraTexture();
            SetCameraFrame(inputTexture);
        }

        private IEnumerator CopyBrowserTextureAtStart()
        {
            // ... wait for sensor connection
            yield return new WaitUntil(() => Globals.Singleton<InputManager>.Instance.Sensor.Status == Sensor.SensorStatus.Connected);
            // This path hands the RawImage to the size changer and does not go through
            // SetCameraFrame.
            BrowserSensorBrowserSizeChanger.InitializeOnTexture(Globals.Singleton<InputManager>.Instance.BrowserSensorManager.BrowserPanel.Browser, _rawImage);
        }
    }
}
