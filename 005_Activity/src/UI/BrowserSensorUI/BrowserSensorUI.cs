/*
 * Runs a local web page in an embedded browser that sends joint data and sensor status back to the
 * input sensor. SensorBrowserPanel sets the page URL and browser switches in Awake. In Start it
 * shrinks the browser to 1x1, subscribes to browser and sensor events and applies the current
 * status. On each page load it registers C# callbacks: initialization triggers model loading,
 * readiness starts capture, and capture requests run startCapture in the page with the chosen
 * webcam and mirror flag. BrowserSensorBrowserSizeChanger keeps the browser in static state, and
 * WebcamErrorPanel pauses game time while a webcam error shows.
 */
using ZenFulcrum.EmbeddedBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using General;
using General.Activity;
using General.Attributes;
using General.Globals;
using GlobalBehaviours;
using I2.Loc;
using InputValvotix;
using InputValvotix.MoveNet;
using SceneControllers;
using UI.ActivitySelection;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using Time = UnityEngine.Time;

namespace UI.BrowserSensorUI
{
    /// <summary>
    /// Keeps one browser and its sizes in static fields, so an Initialize method must run first;
    /// the resize methods assert that a texture exists before resizing.
    /// </summary>
    public static class BrowserSensorBrowserSizeChanger
    {

        private static ZenFulcrum.EmbeddedBrowser.Browser _browser;
        private static Vector2Int _browserSize;
        private static Texture2D _customBrowserTexture;

        public static void InitializeInDebugWindow(ZenFulcrum.EmbeddedBrowser.Browser browser)
        {
            _browser = browser;
            // Records the debug-window size without resizing; SetBrowserToDebugWindowSize applies
            // it later.
            _browserSize = new Vector2Int(640, 550);
        }

        public static void InitializeOnTexture(ZenFulcrum.EmbeddedBrowser.Browser browser, RawImage customBrowserImage)
        {
            _browser = browser;
            // A 640x550 texture with clamped wrapping becomes the RawImage's texture, and the
            // browser is resized to match it straight away.
            var newTex = new Texture2D(640, 550, TextureFormat.ARGB32, false);
            newTex.wrapMode = TextureWrapMode.Clamp;
            _customBrowserTexture = newTex;
            customBrowserImage.texture = _customBrowserTexture;
            SetBrowserToTextureSize();
        }

        public static void SetBrowserToDebugWindowSize()
        {
            Assert.IsNotNull(_browser.Texture, "trying to resize before texture is set");
            _browser.Resize(_browserSize.x, _browserSize.y);
        }
        
        public static void SetBrowserToTextureSize()
        {
            Assert.IsNotNull(_customBrowserTexture, "trying to resize before texture is set");
            _browser.Resize(_customBrowserTexture);
        }
        
        public static void SetBrowserToInvisibleSizeForHighPerformance()
        {
            Assert.IsNotNull(_browser.Texture, "trying to resize before texture is set");
            // Shrinks the browser's render size to a single pixel while the page stays loaded;
            // CheckBrowserIsCorrectSizeForHighPerformance asserts this size whenever the debug
            // view is hidden.
            _browser.Resize(1, 1);
        }

        public static void CheckBrowserIsCorrectSizeForHighPerformance()
        {
            if (!Singleton<GlobalBehaviour>.Instance.DebugHelper.MoveNetDebugVisible)
            {
                Assert.IsTrue(_browser.Texture.width == 1);
                Assert.IsTrue(_browser.Texture.height == 1);
            }
        }
    }
    

    /// <summary>
    /// Activating both panels here runs their Awake and Start even when they are saved inactive in
    /// the scene.
    /// </summary>
    public class BrowserSensorManager : ValvotixMonoBehaviour
    {
        
        [SerializeField] private SensorBrowserPanel _browserPanel;
        [SerializeField] private WebcamErrorPanel _webcamErrorPanel;
        
        protected override void Awake()
        {
            base.Awake();
            _browserPanel.gameObject.SetActive(true);
            _webcamErrorPanel.gameObject.SetActive(true);
        }

        public SensorBrowserPanel BrowserPanel => _browserPanel;
    }
    
    public class SensorBrowserPanel : ValvotixMonoBehaviour
    {
        [SerializeField] private ZenFulcrum.EmbeddedBrowser.Browser _browser;
        public ZenFulcrum.EmbeddedBrowser.Browser Browser => _browser;
        [SerializeField] private Text _moveNetFPS;
        [SerializeField] private Text _statusText;
        /// <summary>
        /// Command-line switches built in the constructor; Awake may add one more before handing
        /// the list to BrowserNative.
        /// </summary>
        private readonly List<string> _browserCommandLineSwitches;
        private const float SlideAnimationTime = 1f;
        private Vector3 _browserPanelOriginalAnchoredPos;
        [GetComponent] private RectTransform _browserPanelRect;
        private const double FPSUpdateFreq = 1d;
        /// <summary>
        /// Seconds accumulated since the FPS label was last refreshed.
        /// </summary>
        private double _timeSinceFPSUpdate = 0d;

        private bool MoveNetDebugVisible => Singleton<GlobalBehaviour>.Instance != null && Singleton<GlobalBehaviour>.Instance.DebugHelper.MoveNetDebugVisible;
        private static readonly Vector3 BrowserPanelSlideInFromOffset = new Vector3(1300f, 0f, 0f);
        /// <summary>
        /// The hidden position is the original anchored position moved 1300 units along x, e.g.
        /// (20, 0) becomes (1320, 0).
        /// </summary>
        private Vector3 BrowserPanelSlideOutPosition => _browserPanelOriginalAnchoredPos + BrowserPanelSlideInFromOffset;

        public SensorBrowserPanel()
        {
            var args = new List<string>();
            args.Add("--disable-smooth-scrolling");
            args.Add("--enable-media-stream");
            _browserCommandLineSwitches = args;
        }
        

        protected override void Awake()
        {
            base.Awake();
            // The original position is captured before any move, since both slide targets are
            // derived from it.
            _browserPanelOriginalAnchoredPos = _browserPanelRect.anchoredPosition;
            gameObject.SetActive(true);
            if (!MoveNetDebugVisible)
            {
                // Starts off screen without animation when the debug view is hidden; Start later
                // calls the slide handler with the same state.
                _browserPanelRect.anchoredPosition = BrowserPanelSlideOutPosition;
            }
            var url = ZenFulcrum.EmbeddedBrowser.Browser.LocalUrlPrefix + "movenet/movenet.html";
            _browser.Url = url;
            Debug.Log("Setting browser url: " + url);

            // The switch is added only on displays at or below 60 Hz, and the result is recorded
            // on the debug helper either way.
            if (ShouldDisableGpuVsync())
            {
                Singleton<GlobalBehaviour>.Instance.DebugHelper.BrowserVSyncIsEnabled = false;
                _browserCommandLineSwitches.Add("--disable-gpu-vsync");           

            }
            else
            {
                Singleton<GlobalBehaviour>.Instance.DebugHelper.BrowserVSyncIsEnabled = true;
            }
            ZenFulcrum.EmbeddedBrowser.BrowserNative.commandLineSwitches = _browserCommandLineSwitches;
            ZenFulcrum.EmbeddedBrowser.BrowserNative.ProfilePath = "c:/CacheMe";
        }

        protected override void Start()
        {
            base.Start();
            BrowserSensorBrowserSizeChanger.InitializeInDebugWindow(_browser);
            // The browser starts at 1x1; the visibility call at the end of Start resizes it to the
            // debug size when the debug view is shown.
            BrowserSensorBrowserSizeChanger.SetBrowserToInvisibleSizeForHighPerformance();
            
            _browser.onLoad += RegisterJS;
            _browser.onCertError += Browser_onError;
            _browser.onFetchError += Browser_onError;
            _browser.onSadTab += Browser_onSadTab;
            _browser.onNavStateChange += Browser_onNavStateChange;

            Singleton<InputManager>.Instance.Sensor.OnStatusChange += BrowserSensor_OnStatusChange;
            Singleton<InputManager>.Instance.Sensor.OnShouldReset += BrowserSensor_onShouldReset;
            Singleton<InputManager>.Instance.Sensor.OnShouldStartCapture += BrowseSensor_OnShouldStartCapture;
            Singleton<InputManager>.Instance.Sensor.OnShouldLoadModel += BrowserSensor_onShouldLoadModel;
            Singleton<GlobalBehaviour>.Instance.DebugHelper.OnMoveNetDebugVisibleChanged += DebugHelper_OnMoveNetDebugVisibleChanged;
            
            // Both handlers are called once with the current state, so the label and the panel
            // position are right before any change event arrives.
            BrowserSensor_OnStatusChange(Singleton<InputManager>.Instance.Sensor.Status);

            DebugHelper_OnMoveNetDebugVisibleChanged(MoveNetDebugVisible);
        }

        private void Update()
        {
            if (!Singleton<InputManager>.Instance.Sensor.IsConnected)
            {
                return;
            }

            // Example: with 0.4 s frames the label updates on the third frame at 1.2 s, and the
            // counter restarts at zero, dropping the 0.2 s excess.
            _timeSinceFPSUpdate += Time.deltaTime;
            if (_timeSinceFPSUpdate > FPSUpdateFreq)
            {
                _timeSinceFPSUpdate = 0;
                _moveNetFPS.text = Singleton<InputManager>.Instance.Sensor.FPS.ToString() + " fps";
            }
        }

        private void OnDestroy()
        {
            if (Singleton<InputManager>.Instance != null)
            {
                Singleton<InputManager>.Instance.Sensor.OnStatusChange -= BrowserSensor_OnStatusChange;
                Singleton<InputManager>.Instance.Sensor.OnShouldReset -= BrowserSensor_onShouldReset;
                Singleton<InputManager>.Instance.Sensor.OnShouldStartCapture -= BrowseSensor_OnShouldStartCapture;
                Singleton<InputManager>.Instance.Sensor.OnShouldLoadModel -= BrowserSensor_onShouldLoadModel;
            }

            if (Singleton<GlobalBehaviour>.Instance != null)
            {
                Singleton<GlobalBehaviour>.Instance.DebugHelper.OnMoveNetDebugVisibleChanged -= DebugHelper_OnMoveNetDebugVisibleChanged;
            }
        }

        private bool ShouldDisableGpuVsync()
        {
            if (Application.isEditor)
            {
                // In the editor every listed resolution must be 60 Hz or less; a build checks only
                // the current one, so a 144 Hz display keeps vsync.
                return Screen.resolutions.All(r => r.refreshRateRatio.value <= 60d);
            }
            
            return Screen.currentResolution.refreshRateRatio.value <= 60d;
        }

        /// <summary>
        /// Subscribed to onLoad, so these names are exposed to the page again whenever it loads,
        /// including after a reset reload.
        /// </summary>
        private void RegisterJS(JSONNode obj)
        {
            _browser.RegisterFunction("processJointData", ProcessJointData);
            _browser.RegisterFunction("webcamError", BrowserSensorWebcamError);
            _browser.RegisterFunction("sensorInitialized", SensorInitialized);
            _browser.RegisterFunction("sensorLoading", SensorLoading);
            _browser.RegisterFunction("sensorReady", SensorReady);
            _browser.RegisterFunction("deviceChange", DeviceChange);
            _browser.RegisterFunction("mirrorChange", MirrorChange);
        }

        private void DebugHelper_OnMoveNetDebugVisibleChanged(bool isDebug)
        {
            if (isDebug)
            {
                SlideInBrowserPanel();
            }
            else
            {
                SlideOutBrowserPanel();
            }
        }

        /// <summary>
        /// Null-checked because the status label may be unassigned.
        /// </summary>
        private void BrowserSensor_OnStatusChange(Sensor.SensorStatus status)
        {
            if (_statusText != null)
            {
                _statusText.text = status.ToString();
            }
        }

        private void BrowserSensor_onShouldReset(bool obj)
        {
            _browser.Reload(false);
        }

        private void BrowseSensor_OnShouldStartCapture(bool falg)
        {
            // Backslashes are escaped before quotes so the quote escapes aren't doubled; e.g. the
            // id a'b is sent as 'a\'b'. A null webcam becomes an empty string.
            var webcam = (Singleton<AppSettings>.Instance.SelectedWebcam ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // The mirror flag is lower-cased so C#'s True/False becomes the JS literals
            // true/false, e.g. startCapture('cam',true);.
            var jsCommand = "startCapture('" + webcam + "'," + Singleton<AppSettings>.Instance.MirrorInput.ToString().ToLower() + ");";
            Debug.Log("Running js: " + jsCommand);
            _browser.EvalJS(jsCommand, "scripted command");
        }
        
        private void BrowserSensor_onShouldLoadModel(bool force)
        {
            var jsCommand = "changeSettings();";
            Debug.Log("Running js: " + jsCommand);
            _browser.EvalJS(jsCommand, "scripted command");
        }

        private void Browser_onNavStateChange()
        {
            // need to notify sensor is initializing so signals flow to Sensor state machine
            Singleton<InputManager>.Instance.Sensor.NotifyInitializing();
        }

        private void Browser_onSadTab()
        {
            Debug.LogError("Browser Crashed?");
        }

        private void Browser_onError(JSONNode obj)
        {
            // window already closed, just ignore.
            if ((string) obj["error"] == "ERR_ABORTED")
            {
                return;
            }
            
            // Any other certificate or fetch error is logged and reported to the sensor through
            // NotifyError.
            Debug.LogError("Browser Page Error " + obj.AsJSON);

            Singleton<InputManager>.Instance.Sensor.NotifyError();
        }

        private void ProcessJointData(JSONNode args)
        {
            // The first argument's value is passed on as a string to the sensor's asynchronous
            // message handler.
            Singleton<InputManager>.Instance.Sensor.ProcessPipeMessage_async((string) args[0].Value);
        }

        private void BrowserSensorWebcamError(JSONNode args)
        {
            Debug.Log("Got webcam error: " + (string) args[0]);
            Singleton<InputManager>.Instance.Sensor.NotifyWebcamError((string) args[0].Value);
        }

        private void SensorInitialized(JSONNode args)
        {
            Debug.Log("Got MoveNet initialized message");
            Singleton<InputManager>.Instance.Sensor.NotifyInitialized();
            // Each initialized message immediately requests a model load with true.
            Singleton<InputManager>.Instance.Sensor.LoadModel(true);
        }

        private void SensorLoading(JSONNode args)
        {
            Debug.Log("Got MoveNet loading message");
            Singleton<InputManager>.Instance.Sensor.NotifyModelLoading();
        }
        
        private void SensorReady(JSONNode args)
        {
            string modelName = (string) args[0].Value;
            Debug.Log("Got MoveNet ready message: " + modelName);
            Singleton<InputManager>.Instance.Sensor.NotifyReady();
            // The model name is only logged; readiness starts capture at once.
            Singleton<InputManager>.Instance.Sensor.StartCapture();
        }

        private void DeviceChange(JSONNode args)
        {
            string deviceId = (string) args[0].Value;
            // An empty or null id leaves the selected webcam unchanged but is still logged.
            if (!string.IsNullOrEmpty(deviceId))
            {
                Singleton<AppSettings>.Instance.SelectedWebcam = deviceId;
                Singleton<InputManager>.Instance.Sensor.NotifyCameraChanged(deviceId);
            }
            Debug.Log("Got device change message: " + deviceId);
        }

        private void MirrorChange(JSONNode args)
        {
            // Stores the page's mirror setting, so the next startCapture command sends the same
            // value back.
            var val = (bool) args[0].Value;
            Singleton<AppSettings>.Instance.MirrorInput = val;
            Debug.Log("Got mirror change message: " + val);
        }

        private void SlideInBrowserPanel()
        {
            BrowserSensorBrowserSizeChanger.SetBrowserToDebugWindowSize();
            // Resizes before sliding, so the page renders at full debug size while it moves in;
            // the slide runs on unscaled time over one second.
            _browserPanelRect.DOAnchorPos(_browserPanelOriginalAnchoredPos, SlideAnimationTime).SetUpdate(true).SetEase(Ease.Linear);
        }

        private void SlideOutBrowserPanel()
        {
            // Shrinks first, so the hidden page stops rendering at full size as soon as it starts
            // sliding away.
            BrowserSensorBrowserSizeChanger.SetBrowserToInvisibleSizeForHighPerformance();
            _browserPanelRect.DOAnchorPos(BrowserPanelSlideOutPosition, SlideAnimationTime).SetUpdate(true).SetEase(Ease.Linear);
        }
    }

    public class WebcamErrorPanel : ValvotixMonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private Localize _webcamErrorTitle;
        [SerializeField] private Localize _webcamErrorDetails;
        [SerializeField] private TelmeViaButton _tryAgainButton;
        [SerializeField] private TelmeViaButton _homeButton;

        /// <summary>
        /// Static, so suppression applies to every instance; while it is true, error statuses fall
        /// to the else branch and close the modal.
        /// </summary>
        public static bool Suppressed { get; set; } = false;
        private const string PauseSourceName = "MoveNetWebcamError";

        protected override void Awake()
        {
            base.Awake();
            // Without an assigned title, the first Localize under the modal, inactive ones
            // included, whose term is the title term is used.
            if (this._webcamErrorTitle == null)
            {
                foreach (Localize t in this._modal.GetComponentsInChildren<Localize>(true))
                {
                    if (t.mTerm == "WebcamError/ErrorTitle")
                    {
                        this._webcamErrorTitle = t;
                        break;
                    }
                }
            }
            _modal.gameObject.SetActive(false);
            _tryAgainButton.onClick.AddListener(TryAgain);
            _homeButton.onClick.AddListener(GoHome);
        }

        protected override void Start()
        {
            base.Start();
            Singleton<InputManager>.Instance.Sensor.OnStatusChange += BrowserSensor_OnStatusChange;
            BrowserSensor_OnStatusChange(Singleton<InputManager>.Instance.Sensor.Status);
        }

        private void OnDestroy()
        {
            if (Singleton<InputManager>.Instance != null)
            {
                Singleton<InputManager>.Instance.Sensor.OnStatusChange -= BrowserSensor_OnStatusChange;
            }
        }

        private void TryAgain()
        {
            Singleton<InputManager>.Instance.Sensor.ResetSensor();
            _tryAgainButton.Loading = true;
            // stop tryAgain button loading after 2s, update in BrowserSensor_OnStatusChange assuming results of reset go to some error
            StartCoroutine(SetButtonNotLoading());
        }

        private void GoHome()
        {
            Singleton<InputManager>.Instance.Sensor.StopCapture();
            _modal.gameObject.SetActive(false);
            Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
        }

        private System.Collections.IEnumerator SetButtonNotLoading()
        {
            // The real-time wait is unaffected by Time.timeScale, so it finishes even if the pause
            // stops scaled time; the Home button appears only if the sensor is still errored then.
            yield return new WaitForSecondsRealtime(2f);
            _tryAgainButton.Loading = false;
            if (Singleton<InputManager>.Instance.Sensor.IsErrored)
            {
                _homeButton.gameObject.SetActive(true);
            }
        }

        private void BrowserSensor_OnStatusChange(Sensor.SensorStatus status)
        {
            if (!Suppressed && (status == Sensor.SensorStatus.ErrorWebcam || status == Sensor.SensorStatus.ErrorWebcamNotFound || status == Sensor.SensorStatus.ErrorWebcamNotReadable))
            {
                // The options menu is hidden only when it holds the pause itself.
                var optionsMenu = FindAnyObjectByType<OptionsMenuUI>();
                if (optionsMenu != null)
                {
                    if (optionsMenu.IsPausedByThis)
                    {
                        optionsMenu.SetPauseMenuVisible(false);
                    }
                }
                
                // Terms are chosen by platform: iOS gets the iPad detail, macOS the Mac one, and
                // everything else the Windows one; the title differs only on laptops.
                _webcamErrorTitle.Term = ApplicationValvotix.IsLaptop ? "WebcamError/ErrorTitleLaptop" : "WebcamError/ErrorTitle";
                _webcamErrorDetails.Term = ApplicationValvotix.IsIOS ? "WebcamError/ErrorDetailIpad" : ApplicationValvotix.IsMacOS ? "WebcamError/ErrorDetailMac" : "WebcamError/ErrorDetailWindows";
                _modal.Open();
                // Home stays hidden until a retry has waited two seconds and the sensor is still
                // errored.
                _homeButton.gameObject.SetActive(false);
                // Pausing under a named source lets the else branch resume only a pause this panel
                // made.
                Singleton<GameTimeHelper>.Instance.Pause(PauseSourceName);
            }
            else
            {
                if (Singleton<GameTimeHelper>.Instance.GetPausedBySource(PauseSourceName))
                {
                    Singleton<GameTimeHelper>.Instance.Resume(PauseSourceName);
                }
                
                _tryAgainButton.Loading = false;
                // Any non-error status, startup ones included, closes the modal and clears the
                // retry spinner.
                _modal.Close();
            }
        }
        
    }
}
