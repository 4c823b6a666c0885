/*
 * Adapts pose data that arrives as JSON text from an embedded browser page into the Sensor
 * interface. ProcessPipeMessage_async stores incoming messages and Update consumes them: it
 * measures the gap between messages, parses them, assigns pose ids and picks the active pose.
 * Update also clears the data and drops the Connected status after periods of silence. The page
 * reports its lifecycle through the Notify methods, which drive Status and OnStatusChange.
 * Requests to start capture or load the model are held as pending flags; Update turns them into
 * events once Status allows, or into a sensor reset after a timeout. Webcam listing, switching and
 * mirroring are sent to the page as JavaScript calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using General;
using General.Utilities;
using InputValvotix.MoveNet;
using JetBrains.Annotations;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using Globals = General.Globals;

namespace InputValvotix.MoveNet
{
    public class BrowserSensor : Sensor
    {
        /// <summary>
        /// Seconds without a new message after which the pose data is replaced with an empty set,
        /// once per silent period.
        /// </summary>
        private const float ClearDataTime = 3f;
        /// <summary>
        /// Seconds since the last processed message after which a Connected sensor is marked
        /// NotConnected.
        /// </summary>
        private const float IsConnectedTime = 5f;
        /// <summary>
        /// Seconds Update waits for a pending capture start or model load before resetting the
        /// sensor.
        /// </summary>
        private const int StartCaptureTimeout = 60;

        private readonly ActivePoseTracker _activePoseTracker = new ActivePoseTracker();

        [CanBeNull] private PoseWithId _activePose;

        /// <summary>
        /// Returned by ActivePose when no pose is active, so callers get pose data rather than
        /// null.
        /// </summary>
        private readonly PoseWithId _emptyPose = new PoseWithId();

        private readonly FramerateCounter _framerateCounter = new FramerateCounter();

        private bool _hasClearedData = false;

        /// <summary>
        /// Written by ProcessPipeMessage_async together with _message and read by Update, hence
        /// volatile; only the newest message survives, since a later one overwrites a message
        /// Update has not yet taken.
        /// </summary>
        private volatile bool _hasNewMessage = false;

        private readonly PoseIdTracker _poseIdTracker = new PoseIdTracker();

        private List<PoseWithId> _filteredPosesWithIds = new List<PoseWithId>();

        private volatile string _message;

        private MoveNetData _moveNetData = new MoveNetData();

        /// <summary>
        /// _noMessageTime counts seconds without new messages and triggers the clear after
        /// ClearDataTime; _lastMessageTime counts seconds since the last processed message and
        /// becomes Latency.
        /// </summary>
        private float _noMessageTime = 0;

        private float _lastMessageTime = 0;

        private bool _shouldStartCapture = false;

        private float _shouldStartCaptureTimeTracker = 0;

        private bool _shouldLoadMoveNet = false;
        private float _shouldLoadMoveNetTimeTracker = 0;

        /// <summary>
        /// Set by SetCameraMirroring; Update pushes the setting to the page once the sensor is no
        /// longer initializing.
        /// </summary>
        private bool _mirrorSettingDirtyFlag = false;

        private Browser _browser;

        public override SensorStatus Status { get; protected set; }

        public override int FPS => _framerateCounter.FPSInt;

        public override int Latency { get; protected set; } = 0;

        /// <summary>
        /// Gets one Latency sample per processed message, in milliseconds, and feeds the average
        /// and standard deviation below.
        /// </summary>
        private readonly MovingAverage _latencyMovingAverage = new MovingAverage(100);
        public override int LatencyAverage => Mathf.RoundToInt(_latencyMovingAverage.Average);
        public override int LatencyStandardDeviation =>
            Mathf.RoundToInt(_latencyMovingAverage.StandardDeviation);

        public override ActivePoseTracker.ActivePoseTrackingMode ActivePoseTrackingMode
        {
            get => _activePoseTracker.TrackingMode;
            set
            {
                _activePoseTracker.SetTrackingMode(value);
                OnActivePoseTrackingModeSet?.Invoke(value);
            }
        }

        public override bool HasActivePose => _activePose != null;

        public override PoseData ActivePose
        {
            get
            {
                if (_activePose == null)
                {
                    return _emptyPose.Data;
                }

                return _activePose.Data;
            }
        }

        /// <summary>
        /// 0 when there is no active pose.
        /// </summary>
        public override float ActivePoseTimestamp => _activePose?.Data.Timestamp ?? 0;

        public override Vector2Int CameraResolution => _moveNetData.CameraFrameResolution;

        public override float TargetAspectRatio { get; set; } = 4.0f / 3.0f;

        public override IList<PoseWithId> Poses => _filteredPosesWithIds;

        public override IList<PoseData> RawPoses => _moveNetData.RawPoses;
        
        public override event Action<List<string>> OnWebcamsUpdated;
        public override event Action<string> OnActiveWebcamChanged;
        
        public override event Action<SensorStatus> OnStatusChange;
        public override event Action<bool> OnShouldReset;
        public override event Action<bool> OnShouldStartCapture;
        public override event Action<bool> OnShouldLoadModel;
        public override event Action<ActivePoseTracker.ActivePoseTrackingMode> OnActivePoseTrackingModeSet;

        private void Update()
        {
            // Mirroring is deferred until initialization ends and is then sent to the page once.
            if (_mirrorSettingDirtyFlag && !IsInitializing)
            {
                UpdateBrowserInputMirroredSetting();
                _mirrorSettingDirtyFlag = false;
            }

            string message = string.Empty;
            if (_hasNewMessage)
            {
                _hasNewMessage = false;
                message = _message;
                _noMessageTime = 0;
                _hasClearedData = false;
            }
            else
            {
                _noMessageTime += Time.unscaledDeltaTime;
            }

            _lastMessageTime += Time.unscaledDeltaTime;

            if (!string.IsNullOrEmpty(message))
            {
                // Latency is the time between processed messages in milliseconds; for example,
                // three frames of 0.016 s since the last one give 48.
                Latency = Mathf.RoundToInt(1000 * _lastMessageTime);
                _latencyMovingAverage.AddObservation(Latency);
                ProcessPoseDataMessage(message);
                _lastMessageTime = 0;
            }
            else if (!_hasClearedData && _noMessageTime > ClearDataTime)
            {
                // An empty message resets to empty pose data, which leaves no poses and no active
                // pose; _hasClearedData stops this from repeating until a message arrives again.
                ProcessPoseDataMessage(string.Empty);
                _hasClearedData = true;
                _framerateCounter.ClearFramerate();
                _noMessageTime += Time.unscaledDeltaTime;
            }
            else
            {
                _noMessageTime += Time.unscaledDeltaTime;
            }

            
            // After 5 s without a processed message, a Connected sensor becomes NotConnected; the
            // next message sets Connected again in ProcessPoseDataMessage.
            if (Status == SensorStatus.Connected && _lastMessageTime > IsConnectedTime)
            {
                SetStatus(SensorStatus.NotConnected);
            }

            // A pending capture start takes precedence: the model-load request is only checked on
            // frames with no capture start pending.
            if (_shouldStartCapture)
            {
                // Already streaming, so the request is simply dropped; Ready or an error state
                // lets the page be asked to start capture.
                if (Status == SensorStatus.Connected)
                {
                    _shouldStartCapture = false;
                }
                else if (Status == SensorStatus.Ready || IsErrored)
                {
                    OnShouldStartCapture?.Invoke(true);
                    _shouldStartCapture = false;
                }
                else
                {
                    // Still waiting: after StartCaptureTimeout seconds the sensor is reset and the
                    // wait restarts, while the request stays pending.
                    if (_shouldStartCaptureTimeTracker > StartCaptureTimeout)
                    {
                        Debug.LogError("Timed out waiting for page to be ready to start MoveNet capture. Resetting...");
                        ResetSensor();
                        _shouldStartCaptureTimeTracker = 0f;
                    }

                    _shouldStartCaptureTimeTracker += Time.deltaTime;
                }
            }
            else if (_shouldLoadMoveNet)
            {
                // Relies on the SensorStatus ordering: any status at or beyond Ready lets the
                // model load.
                if (Status >= SensorStatus.Ready)
                {
                    OnShouldLoadModel?.Invoke(true);
                    _shouldLoadMoveNet = false;
                }
                else
                {
                    if (_shouldLoadMoveNetTimeTracker > StartCaptureTimeout)
                    {
                        Debug.LogError("Timed out waiting for MoveNet to load. Resetting...");
                        ResetSensor();
                        _shouldLoadMoveNetTimeTracker = 0f;
                    }

                    _shouldLoadMoveNetTimeTracker += Time.deltaTime;
                }
            }
        }

        public override IEnumerable<ulong> GetStickyModeTrackedIds()
        {
            return _activePoseTracker.GetStickyModeTrackedIds();
        }


        public override Texture GetCameraTexture()
        {
            Texture2D texture = new Texture2D(128, 128);
            texture.Apply();
            return texture;
        }

        private int _amountFramesToSkip;

        private int _framesMissedCounter;
        
        /// <summary>
        /// divider sets how many incoming messages are skipped between kept ones; see
        /// ProcessPipeMessage_async.
        /// </summary>
        public override void ToggleDebugSensorFPS(int divider)
        {
            _amountFramesToSkip = divider;
        }
        public override int DebugMoveNetAmountFramesToSkip => _amountFramesToSkip;
        public override void ProcessPipeMessage_async(string message)
        {
            
            // With 2, the first two calls are dropped, the third is kept, then every second call
            // is kept; with 0, every message is kept. Only kept messages count toward FPS.
            if (_framesMissedCounter >= _amountFramesToSkip)
            {
                _message = message;
                _hasNewMessage = true;
                _framesMissedCounter = 0;
                _framerateCounter.Update_OnNewFrame();
            }
            _framesMissedCounter++;
        }

        public override void ResetSensor()
        {
            OnShouldReset?.Invoke(true);
        }

        public override void LoadModel(bool force = false)
        {
            // Only a forced call queues the load and restarts its timeout; Update raises
            // OnShouldLoadModel once Status reaches Ready.
            if (force)
            {
                _shouldLoadMoveNet = true;
                _shouldLoadMoveNetTimeTracker = 0f;
            }
        }

        public override void ResetModel()
        {
            LoadModel(force: false);
        }



        public override void StartCapture()
        {
            // Queues the request and restarts its timeout; Update raises OnShouldStartCapture once
            // the page is ready.
            _shouldStartCapture = true;
            _shouldStartCaptureTimeTracker = 0f;
        }

        public override void StopCapture()
        {
        }

        public override void NotifyInitializing()
        {
            SetStatus(SensorStatus.Initializing);
            _framerateCounter.ClearFramerate();
            _hasNewMessage = false;
        }

        public override void NotifyWebcamError(string errorCode)
        {
            SensorStatus webcamError = SensorStatus.ErrorWebcam;
            // NotReadableError and NotFoundError map to specific statuses; any other code becomes
            // the generic ErrorWebcam.
            if (errorCode == "NotReadableError")
            {
                webcamError = SensorStatus.ErrorWebcamNotReadable;
            }
           
            else if (errorCode == "NotFoundError")
            {
                webcamError = SensorStatus.ErrorWebcamNotFound;
            }

            SetStatus(webcamError);
            _framerateCounter.ClearFramerate();
        }

        public override void NotifyReady()
        {
            SensorStatus status = SensorStatus.Ready;
            SetStatus(status);
        }

        public override void NotifyInitialized()
        {
            SensorStatus status = SensorStatus.Initialized;
            SetStatus(status);
        }

        public override void NotifyModelLoading()
        {
            SensorStatus status = SensorStatus.ModelLoading;
            SetStatus(status);
        }

        public override void SetCameraMirroring(bool mirror)
        {
            Globals.Singleton<AppSettings>.Instance.MirrorInput = mirror;
            _mirrorSettingDirtyFlag = true;
        }

        private void UpdateBrowserInputMirroredSetting()
        {
            bool mirror = Globals.Singleton<AppSettings>.Instance.MirrorInput;
            // bool.ToString gives True or False, so it is lowered to form a JavaScript literal,
            // for example changeMirrorSetting(true);.
            string command = "changeMirrorSetting(" + mirror.ToString().ToLower() + ");";
            Debug.Log("Running js: " + command);
            if (_browser == null)
            {
                // Fetched from the InputManager the first time it is needed.
                _browser = Globals.Singleton<InputManager>.Instance.BrowserSensorManager.BrowserPanel.Browser;
            }
            _browser.EvalJS(command, "scripted command");
        }

        public override void NotifyCameraChanged(string webcamName)
        {
            OnActiveWebcamChanged?.Invoke(webcamName);
        }

        private struct Device
        {
            public string ID { get; }
            public string Name { get; }

            public Device(string id, string name)
            {
                ID = id;
                Name = name;
            }
        }

        private readonly List<Device> _listOfDevices = new List<Device>();

        private string _activeWebcamName = "";

        /// <summary>
        /// Get the webcams available through the browser sensor.
        /// </summary>
        public override List<String> GetAvailableWebcams()
        {
            // Relies on the status ordering: any status before Connected returns an empty list.
            if (Status < SensorStatus.Connected)
            {
                Debug.LogWarning("Trying to get webcams while sensor is not connected.");
                return new List<string>();
            }

            // The list is rebuilt from scratch. Devices arrive one at a time through the
            // sendDevice callback, each raising OnWebcamsUpdated, so the names returned here are
            // only what the list holds when this call returns.
            _listOfDevices.Clear();
            CollectDevicesFromBrowser();
            return GetDeviceNames();
        }

        public override string GetActiveWebcam()
        {
            return _activeWebcamName;
        }

        private List<string> GetDeviceNames()
        {
            return _listOfDevices.Select(device => device.Name).ToList();
        }

        private void CollectDevicesFromBrowser()
        {
            Debug.Log("Retrieving devices from browser");
            _browser = Globals.Singleton<InputManager>.Instance.BrowserSensorManager.BrowserPanel.Browser;
            // Registers AddDevice as sendDevice before asking the page for its devices, so the
            // callback exists when the page replies.
            _browser.RegisterFunction("sendDevice", AddDevice);

            _browser.EvalJS("getListOfDevices();", "scripted command");
        }

        public override void ChangeActiveWebcam(string webcamName)
        {
            string selectedOption = webcamName;
            // Device is a struct, so when no name matches, Find returns a default Device whose ID
            // is null, and EscapeJsString then sends an empty id.
            string deviceId = _listOfDevices.Find(device => device.Name.Equals(selectedOption)).ID;

            _activeWebcamName = webcamName;

            string command = "changeDevice('" + EscapeJsString(deviceId) + "');";
            Debug.Log("Running js: " + command);
            _browser.EvalJS(command, "scripted command");
        }

        /// <summary>
        /// Escapes text for a single-quoted JavaScript literal. Backslashes are doubled first so
        /// the escapes added afterwards are not doubled again; for example, a'b becomes a\'b. Null
        /// or empty input gives an empty string.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private bool _activeWebcamSet = false;

        private void AddDevice(JSONNode args)
        {
            string deviceId = (string)args[0].Value;
            string deviceName = (string)args[1].Value;

            // Only the first device ever reported becomes the active webcam; the flag is never
            // cleared, so later listings do not change that choice.
            if (!_activeWebcamSet)
            {
                _activeWebcamName = deviceName;
                _activeWebcamSet = true;
                OnActiveWebcamChanged?.Invoke(deviceName);
            }
            
            Debug.Log("Webcam added: " + deviceName);

            _listOfDevices.Add(new Device(deviceId, deviceName));
            OnWebcamsUpdated?.Invoke(GetDeviceNames());
        }

        public override void NotifyError()
        {
            SetStatus(SensorStatus.Error);
            _framerateCounter.ClearFramerate();
        }

        private void SetStatus(SensorStatus status)
        {
            // Raises OnStatusChange and logs only on an actual change, so repeated notifications
            // of the same status are silent.
            if (Status != status)
            {
                Status = status;
                OnStatusChange?.Invoke(status);
                Debug.Log("MoveNet Sensor Status change: " + status);
            }
        }
        
        private void ProcessPoseDataMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                // Empty input replaces the data with an empty set without touching Status.
                _moveNetData = new MoveNetData();
            }
            else
            {
                SetStatus(SensorStatus.Connected);
                _moveNetData = JsonUtility.FromJson<MoveNetData>(message);
            }

            // Order matters: the poses receive the frame resolution and timestamp first, ids are
            // assigned next, and the active pose is chosen from the id-tagged list that sticky
            // tracking depends on.
            _moveNetData.InitializeFully(Time.unscaledTime);

            _filteredPosesWithIds = _poseIdTracker.DetermineIds(_moveNetData.Poses, Time.unscaledTime);
            _activePose = _activePoseTracker.DetermineActivePose(Poses, Time.unscaledTime);
        }
    }
}
