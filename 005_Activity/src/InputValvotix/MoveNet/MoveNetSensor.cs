/*
 * Turns webcam frames into a single tracked pose. Awake creates the MoveNet predictor, adds a
 * WebCamInput and subscribes to its frame and error callbacks. IsUpdateEnabled starts or stops
 * capture, and capture waits for camera permission in a coroutine before opening the selected
 * webcam. Each accepted frame goes through InvokeAsync to the predictor; a result whose mean score
 * passes MinPoseConfidence becomes a new MoveNetPoseData, published as the one pose with id 0.
 * Mirroring changes are only flagged when requested and are applied on the main thread in Update
 * or on scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General;
using InputValvotix.MoveNet;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Globals = General.Globals;

namespace InputValvotix.MoveNet
{
    public class MoveNetSensor : Sensor
    {
        public override float TargetAspectRatio => DefaultAspectRatio;

        // Can be used for zoning in on specific issues of the image processing.
        private readonly bool _debugShowResizedCameraImage = false;

        /// <summary>
        /// A mean joint confidence below this drops the frame's pose: activePose becomes null and
        /// Poses is emptied.
        /// </summary>
        private const float MinPoseConfidence = 0.15f;
        private const string PoseDetectionModelFile = "sp_ltn_f16.tflite";
        private const int HighEndAndroidRamMb = 7000;

        private PoseResult poseResult;
        public MoveNetImagePredictor poseDetect { get; private set; }

        private WebCamInput _webCamInput;
        /// <summary>
        /// Null until a frame passes MinPoseConfidence, and null again after any frame that fails
        /// it; ActivePose then falls back to emptyPose.
        /// </summary>
        [CanBeNull] private MoveNetPoseData activePose;

        public override PoseData ActivePose => activePose ?? emptyPose;
        public override bool HasActivePose => activePose != null;
        public override float ActivePoseTimestamp => _activePoseTimestamp;

        /// <summary>
        /// Never given a result, so its positions stay zero and its confidence getter returns 0.
        /// </summary>
        private readonly MoveNetPoseData emptyPose = new MoveNetPoseData();

        readonly FramerateCounter _framerateCounter = new FramerateCounter();

        /// <summary>
        /// Holds at most one entry, always with id 0; the same list instance is cleared and
        /// refilled on each processed frame.
        /// </summary>
        private IList<PoseWithId> _poses = new List<PoseWithId>();

        public override IList<PoseWithId> Poses => _poses;

        /// <summary>
        /// Time.unscaledTime of the last pose that passed the threshold; frames that fail leave it
        /// unchanged.
        /// </summary>
        float _activePoseTimestamp = 0;

        /// <summary>
        /// The webcam texture of the last processed frame; _lastInputFrame holds the predictor's
        /// InputTex for the same frame.
        /// </summary>
        Texture _lastImageFrame;
        Texture _lastInputFrame;

        /// <summary>
        /// When set to <c>true</c> webcam capture will be updating and
        /// the pose data and texture will be updating.
        /// </summary>
        public override bool IsUpdateEnabled
        {
            get => _isUpdateEnabled;
            // A change only starts capture when it is not running and only stops it when it is, so
            // setting the same value twice has no further effect.
            set
            {
                _isUpdateEnabled = value;
                if (_isUpdateEnabled)
                {
                    if (!_captureStarted)
                    {
                        StartCapture();
                    }
                }
                else
                {
                    if (_captureStarted)
                    {
                        StopCapture();
                    }
                }
            }
        }

        bool _captureStarted = false;
        bool _isUpdateEnabled = false;

        /// <summary>
        /// The time spent waiting for webcam permission before attaching to the webcam
        /// </summary>
        public float AttachToWebcamTime { get; private set; }

        Coroutine _attachWebcamCoroutine;

        #region Monobehavior
        protected override void Awake()
        {
            base.Awake();

            // The predictor is created before the texture listener is attached, since
            // OnTextureUpdate passes frames straight to it.
            InitModel();

            SceneManager.sceneLoaded += OnSceneLoaded;

            _webCamInput = gameObject.AddComponent<WebCamInput>();
            _webCamInput.OnTextureUpdate.AddListener(OnTextureUpdate);
            _webCamInput.OnWebcamError += OnWebcamError;
        }

        /// <summary>
        /// Set by SetCameraMirroring and cleared whenever the mirror setting is pushed to the
        /// webcam input.
        /// </summary>
        bool _mirrorSettingDirtyFlag = false;

        private void Update()
        {
            //If the app setting to mirror to webcam input changed, then we wait for an update
            // event on the main thread before we let the webcam input know it has to flip.
            // This prevents we access Unity objects from another thread.
            if (_mirrorSettingDirtyFlag && _webCamInput != null)
            {
                UpdateWebcamMirrorInput(_webCamInput);
            }
        }

        private void OnDestroy()
        {
            // Disposing the predictor lets the lockstep variant stop and join its worker thread.
            poseDetect?.Dispose();
        }

        /// <summary>
        /// Reapplies the stored mirror setting on every scene load, even when the dirty flag is
        /// clear.
        /// </summary>
        void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            if (_webCamInput != null)
            {
                UpdateWebcamMirrorInput(_webCamInput);
            }
        }
        #endregion

        #region Public interface
        public override void StartCapture()
        {
            if (_captureStarted) return;

            // Both platform permissions are requested on every start; AttachToWebCam then waits
            // only on the platform it runs on.
            Application.RequestUserAuthorization(UserAuthorization.WebCam);

            UnityEngine.Android.Permission.RequestUserPermission(UnityEngine.Android.Permission.Camera);

            _attachWebcamCoroutine = StartCoroutine(AttachToWebCam());

            // Marked as started as soon as the coroutine begins, before the camera is open, so
            // repeated calls do not queue a second attach.
            _captureStarted = true; 
        }

        public override void StopCapture()
        {
            // Stopping a pending coroutine keeps it from opening the camera after capture was
            // turned off.
            if (_attachWebcamCoroutine != null)
            {
                StopCoroutine(_attachWebcamCoroutine);
                _attachWebcamCoroutine = null;
            }

            // Does not check _captureStarted, so it can be called in any state once Awake has
            // created the webcam input.
            _webCamInput.StopCamera();
            _captureStarted = false;

            AttachToWebcamTime = 0;
            SetStatus(SensorStatus.NotConnected);
            _framerateCounter.ClearFramerate();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Polls once per frame until permission is granted on iOS or Android, adding unscaled
        /// frame time to AttachToWebcamTime while waiting; other platforms continue at once. The
        /// counter resets to zero when the camera opens with the webcam stored in the settings.
        /// </summary>
        IEnumerator AttachToWebCam()
        {
            if (ApplicationValvotix.IsIOS)
            {
                while (!Application.HasUserAuthorization(UserAuthorization.WebCam))
                {
                    AttachToWebcamTime += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            if (ApplicationValvotix.IsAndroid)
            {
                while (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(UnityEngine.Android.Permission.Camera))
                {
                    AttachToWebcamTime += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            AttachToWebcamTime = 0;
            _webCamInput.InitCamera(Globals.Singleton<AppSettings>.Instance.SelectedWebcam);

            UpdateWebcamMirrorInput(_webCamInput);
            yield return null;
        }

        private void UpdateWebcamMirrorInput(WebCamInput input)
        {
            input.MirrorInput = Globals.Singleton<AppSettings>.Instance.MirrorInput;
            _mirrorSettingDirtyFlag = false;
        }

        /// <summary>
        /// Sets how many frames are skipped between processed ones; 0 processes every frame.
        /// </summary>
        public override void ToggleDebugSensorFPS(int divider)
        {
            _amountFramesToSkip = divider;
        }
        
        int _amountFramesToSkip;
        int _framesMissedCounter;

        /// <summary>
        /// Any incoming frame marks the sensor connected, even while updates are disabled; in that
        /// case the frame is dropped and the framerate cleared.
        /// </summary>
        void OnTextureUpdate(Texture texture)
        {
            SetStatus(SensorStatus.Connected);

            if (!IsUpdateEnabled)
            {
                _framerateCounter.ClearFramerate();
                return;
            }

            //See if we're asked to skip frames
            if (_framesMissedCounter < _amountFramesToSkip)
            {
                _framesMissedCounter++;
                return;
            }
            // Reached once the counter equals the skip count: with 2, two frames raise it to 2,
            // and the third is processed and resets it.
            _framesMissedCounter = 0;
            _lastImageFrame = texture;
            InvokeAsync(texture);
        }

        void OnWebcamError()
        {
            SetStatus(SensorStatus.ErrorWebcam);
        }


        void InvokeAsync(Texture texture)
        {
            var trackingImprovements = Globals.Singleton<InputManager>.Instance.TrackingImprovements;

            //Skip the updating important when its not applicable
            if (Mathf.Approximately(poseDetect.ShiftFraction, poseDetect.ShiftFractionInOutput)
                && Mathf.Approximately(poseDetect.ShiftFraction, poseDetect.ShiftFractionInInput))
            {
                // Runs only when the shift fractions for input, output and read results all agree,
                // meaning each stage carries the same shift.
                trackingImprovements.Update();
            }

            poseResult = poseDetect.InvokeAsync(texture, trackingImprovements.Settings, out bool hasNewData);
            _lastInputFrame = poseDetect.InputTex;

            // Without new data the previous pose, timestamp and framerate are left as they were.
            if (!hasNewData)
            {
                return;
            }

            if (poseResult.Score >= MinPoseConfidence)
            {
                // The real webcam size sets the aspect ratio and pixel range used by
                // MoveNetPoseData.
                var webCamSize = _webCamInput.GetWebcamRealSize();
                // A fresh instance per frame leaves PoseData objects handed out earlier unchanged.
                activePose = new MoveNetPoseData();
                activePose.SetNewPoseResult(poseResult, webCamSize.x, webCamSize.y);
                _activePoseTimestamp = Time.unscaledTime;

                var playerPoseWithId = new PoseWithId(activePose, 0);
                _poses.Clear();
                _poses.Add(playerPoseWithId);
            }
            else
            {
                activePose = null;

                _poses.Clear();
            }

            // Counts every frame with new data, including those whose pose was dropped.
            _framerateCounter.Update_OnNewFrame();
        }

        public override IEnumerable<ulong> GetStickyModeTrackedIds()
        {
            // Always the single id 0 that Poses uses.
            var ids = new List<ulong>();
            ids.Add(0);
            return ids;
        }

        public override Texture GetCameraTexture()
        {
            // Initialized to false, so the webcam frame is returned; true returns the predictor's
            // resized input instead.
            if (_debugShowResizedCameraImage)
            {
                return _lastInputFrame;
            }

            return _lastImageFrame;
        }

        public override void ResetSensor()
        {
            if (_webCamInput == null)
            {
                return;
            }

            _webCamInput.RestartActiveCamera();
        }

        #endregion

        private void InitModel()
        {
            // Disposes any previous predictor first so its resources are released before the
            // replacement is built.
            poseDetect?.Dispose();
            poseDetect = SelectPredictor();
        }

        private static MoveNetImagePredictor SelectPredictor()
        {
            var platform = Application.platform;
            var systemMemoryMb = SystemInfo.systemMemorySize;
            var kind = SelectPredictorKind(platform, systemMemoryMb);
            Debug.Log($"MoveNet predictor: {kind} ({platform}, {systemMemoryMb})");
            // Decoupled maps to ThreadedMovenetImagePredictor and Lockstep to
            // LockstepMovenetImagePredictor, both loading the same model file; any other enum
            // value throws.
            return kind switch
            {
                MoveNetPredictorKind.Decoupled => new ThreadedMovenetImagePredictor(PoseDetectionModelFile),
                MoveNetPredictorKind.Lockstep => new LockstepMovenetImagePredictor(PoseDetectionModelFile),
                _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unhandled predictor kind")
            };
        }

        /// <summary>
        /// Classifies which MoveNet predictor variant a given device class should get.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Laptops get the decoupled predictor; iOS always gets <see cref="MoveNetPredictorKind.Lockstep"/>;
        /// Android gets lockstep on >= <see cref="HighEndAndroidRamMb"/> MB RAM and decoupled below it.
        /// Unexpected platforms fall back to the decoupled predictor.
        /// </para>
        /// <para>
        /// Taking platform and memory as parameters keeps this pure and unit-testable — the call
        /// site passes <see cref="Application.platform"/> and <see cref="SystemInfo.systemMemorySize"/>.
        /// </para>
        /// </remarks>
        public static MoveNetPredictorKind SelectPredictorKind(RuntimePlatform platform, int systemMemoryMb)
        {
            if (ApplicationValvotix.IsLaptopPlatform(platform))
            {
                return MoveNetPredictorKind.Decoupled;
            }

            if (ApplicationValvotix.IsAndroidPlatform(platform))
            {
                // Example: 6000 MB is below 7000 and gets Decoupled, while exactly 7000 MB gets
                // Lockstep.
                return systemMemoryMb < HighEndAndroidRamMb
                    ? MoveNetPredictorKind.Decoupled
                    : MoveNetPredictorKind.Lockstep;
            }

            if (ApplicationValvotix.IsIOSPlatform(platform))
            {
                return MoveNetPredictorKind.Lockstep;
            }

            // Logs an error but still returns a usable kind, so startup continues.
            Debug.LogError($"MoveNetSensor.SelectPredictorKind: unexpected platform {platform}; defaulting to decoupled predictor.");
            return MoveNetPredictorKind.Decoupled;
        }
        #region AbstractMethods

        /// <summary>
        /// No-op: the model is loaded in Awake through InitModel.
        /// </summary>
        public override void LoadModel(bool force = false) { }


        public override void ResetModel() { }

        public override void NotifyInitializing() { }
        public override void NotifyWebcamError(string errorCode) { }
        public override void NotifyReady() { }
        public override void NotifyInitialized() { }
        public override void NotifyModelLoading() { }

        public override List<string> GetAvailableWebcams()
        {
            return _webCamInput.GetWebcams().Select(cam => cam.name).ToList();
        }

        public override void ChangeActiveWebcam(string camName)
        {
            _webCamInput.ChangeActiveDeviceByName(camName);
            // The event fires with the requested name as soon as the switch has been requested.
            OnActiveWebcamChanged.Invoke(camName);
        }

        public override void NotifyCameraChanged(string camName)
        {
            OnActiveWebcamChanged.Invoke(camName);
        }

        public override string GetActiveWebcam()
        {
            //If there is no active webcam setup yet, return the one stored in settings
            return _webCamInput.ActiveDevice?.name ?? Globals.Singleton<AppSettings>.Instance.SelectedWebcam;
        }

        public override void SetCameraMirroring(bool mirrored)
        {
            // Only stores the setting and raises the flag; Update pushes it to the webcam input on
            // the main thread.
            Globals.Singleton<AppSettings>.Instance.MirrorInput = mirrored;
            _mirrorSettingDirtyFlag = true;
        }

        public override void NotifyError() { }

        #endregion

        /// <summary>
        /// Raises OnStatusChange and logs only on a real change, so the Connected call made for
        /// every frame stays silent after the first.
        /// </summary>
        private void SetStatus(SensorStatus status)
        {
            if (Status != status)
            {
                Status = status;
                OnStatusChange.Invoke(status);
                Debug.Log("MoveNet Sensor Status change: " + status);
            }
        }

        public override void ProcessPipeMessage_async(string message)
        {
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke can be called without a null check.
        /// </summary>
        public sealed override event Action<SensorStatus> OnStatusChange = (status) => { };
        public override event Action<bool> OnShouldReset = (b) => { };
        public override event Action<List<string>> OnWebcamsUpdated = (b) => { };
        public override event Action<string> OnActiveWebcamChanged = (b) => { };
        public override event Action<bool> OnShouldStartCapture = (b) => { };
        public override event Action<bool> OnShouldLoadModel = (b) => { };
        public override event Action<ActivePoseTracker.ActivePoseTrackingMode> OnActivePoseTrackingModeSet = (mode) => { };

        public override int FPS => _framerateCounter.FPSInt;
    }
}
