/*
 * Drives a single webcam through WebCamTexture and turns each new frame into a 4:3 RenderTexture,
 * cropped, rotated and mirrored as needed, for OnTextureUpdate listeners. InitCamera lists the
 * devices and picks the saved name or a default chosen by WebCamUtil; RestartActiveCamera then
 * creates and plays the texture, and Update polls it every frame. Update reports errors through
 * OnWebcamError and stops the camera when playback stops or frames stall past a timeout. It
 * restarts the camera for a device whose name matches the checked substring, a bounded number of
 * times, or after a detected sleep. The cached device list and ActiveDevice are refreshed together
 * whenever the camera is stopped.
 */
using System;
using System.Collections.Generic;
using GlobalBehaviours;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TensorFlowLite;
using Debug = UnityEngine.Debug;

namespace InputValvotix.MoveNet
{
    public sealed class WebCamInput : MonoBehaviour
    {
        /// <summary>
        /// Delivered frames are cropped to this width-to-height ratio.
        /// </summary>
        public const float TargetAspectRatio = 4 / 3f;
        /// <summary>
        /// Seconds without a usable frame before the camera is reported as failed and stopped.
        /// </summary>
        private const float Timeout = 5f;

        /// <summary>
        /// Requested capture size; the device may deliver another size, and GetWebcamRealSize
        /// returns this value until a frame has been resized.
        /// </summary>
        private readonly Vector2Int _requestSize = new Vector2Int(640, 480);

        [SerializeField]
        private int requestFps = 60;

        /// <summary>
        /// Kinect can freeze on startup. When we detect this,
        /// we can try restarting camera. How long camera can freeze
        /// before camera is restarted? In seconds.
        /// </summary>
        private const float KinectTimeout = 4f;

        /// <summary>
        /// After reaching this limit, no more retries are done.
        /// </summary>
        private const int KinectMaxRetries = 3;

        /// <summary>
        /// Current amount of retries.
        /// </summary>
        private int _kinectRetries = 0;

        // May be null if webcam handling should be skipped.
        public Action OnWebcamError;

        /// <summary>
        /// Serializable UnityEvent subclass so texture listeners can be wired in the Inspector.
        /// </summary>
        [Serializable]
        public class TextureUpdateEvent : UnityEvent<Texture>
        {
        }

        /// <summary>
        /// Receives the resized RenderTexture of each new frame.
        /// </summary>
        public TextureUpdateEvent OnTextureUpdate = new TextureUpdateEvent();
        /// <summary>
        /// Cached device list, rebuilt by RefreshDeviceList; ChangeActiveDeviceByName searches only
        /// this cache.
        /// </summary>
        private readonly List<WebCamDevice> _devices = new List<WebCamDevice>();
        private TextureResizer _resizer;

        public WebCamDevice? ActiveDevice { get; private set; }
        private WebCamTexture _webCamTexture;
        /// <summary>
        /// True between a successful RestartActiveCamera and StopCamera; Update does nothing while
        /// it is false.
        /// </summary>
        private bool _shouldBePlaying;
        /// <summary>
        /// Unscaled time of the last delivered frame or camera start; the stall timers measure from
        /// it.
        /// </summary>
        private float _lastUpdateTimestamp;
        private bool _resetLastUpdateTimestampNextFrame;

        private RenderTexture _lastResizedTexture;
        public bool MirrorInput { get; set; }

        private void Awake()
        {
            _resizer = new TextureResizer();
        }

        private void OnDestroy()
        {
            StopCamera();
            _resizer?.Dispose();
        }

        /// <summary>
        /// Scene loads are watched only while enabled, so a texture that stopped playing can be
        /// resumed.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void Update()
        {
            if (!_shouldBePlaying)
            {
                return;
            }

            // The texture stopped although it should be playing, so the error is reported and the
            // camera stopped without a retry.
            if (!_webCamTexture.isPlaying)
            {
                // Check if it is expected to be playing but isn't.
                Debug.LogWarning("Camera should be playing but it is not.");
                OnWebcamError?.Invoke();
                StopCamera();
            }
            else if (!_webCamTexture.didUpdateThisFrame ||
                     _webCamTexture.width <= 16 || _webCamTexture.height <= 16)
            {
                // No usable frame this update: either none arrived, or the texture is still at a
                // size of 16 pixels or less on a side. A zero timestamp is seeded with the current
                // time so the stall timer starts now.
                if (_lastUpdateTimestamp == 0 || _resetLastUpdateTimestampNextFrame)
                {
                    _lastUpdateTimestamp = Time.unscaledTime;
                    _resetLastUpdateTimestampNextFrame = false;
                }

                float timeSinceUpdate = Time.unscaledTime - _lastUpdateTimestamp;
                // A stalled device whose name contains the checked substring is restarted after 4
                // s, up to 3 times. Each restart reseeds the timestamp, so a device whose last
                // frame was at time 10 is retried near 14, 18 and 22; after that only the sleep
                // and 5 s timeout checks apply. The retry count resets only when a frame arrives.
                if (IsActiveDeviceKinect() && timeSinceUpdate > KinectTimeout &&
                    _kinectRetries < KinectMaxRetries)
                {
                    Debug.LogWarning($"Known issue: Kinect RGB fails to load. " +
                                     $"Retry #{_kinectRetries}");
                    _kinectRetries++;
                    // A false result means no device was found even after refreshing the list.
                    if (!RestartActiveCamera())
                    {
                        Debug.LogWarning("No active camera. Kinect unplugged?");
                        OnWebcamError?.Invoke();
                    }
                }
                else if (SleepDetector.SleepDetectedThisFrame)
                {
                    Debug.Log("Sleep detected in WebCamInput. Restarting camera.");
                    // The restart reseeds the timestamp, so the timeout below starts counting
                    // again after a sleep.
                    RestartActiveCamera();
                }
                else if (timeSinceUpdate > Timeout)
                {
                    Debug.LogWarning($"Camera didn't update for {Timeout}s. " +
                                     $"Texture: {_webCamTexture.width}x{_webCamTexture.height}, " +
                                     $"didUpdateThisFrame: {_webCamTexture.didUpdateThisFrame}, " +
                                     $"lastUpdate: {_lastUpdateTimestamp}, now: {Time.unscaledTime}");
                    // After 5 s without a frame the error is reported and the camera stopped, with
                    // no further retry.
                    OnWebcamError?.Invoke();
                    StopCamera();
                }
            }
            else if (Time.unscaledTime != _lastUpdateTimestamp)
            {
                // The timestamp test skips a frame whose time equals the stored one, such as the
                // frame in which RestartActiveCamera stamped it. A delivered frame also resets the
                // retry count.
                _lastUpdateTimestamp = Time.unscaledTime;
                _kinectRetries = 0;
                // Whether the device is front-facing is passed on so NormalizeWebcam can choose
                // the mirroring.
                RenderTexture resizedTexture =
                    NormalizeWebcam(_webCamTexture, TargetAspectRatio,
                        ActiveDevice is { isFrontFacing: true });
                OnTextureUpdate.Invoke(resizedTexture);
            }
        }

        private static WebCamDevice[] GetWebcamsAndRequestPermissionOnIpad()
        {
            return WebCamTexture.devices;
        }

        /// <summary>
        /// Chooses from a fresh list: the saved name if it is listed, otherwise the default from
        /// WebCamUtil (the first device on non-mobile platforms, a front-facing wide-angle camera
        /// preferred on mobile), then starts it. With no devices at all it reports an error; when
        /// neither name matches it only logs, and nothing starts.
        /// </summary>
        public void InitCamera(string savedDeviceName)
        {
            WebCamDevice[] devices = GetWebcamsAndRequestPermissionOnIpad();
            if (devices.Length == 0)
            {
                Debug.Log("No webcam devices found");
                OnWebcamError?.Invoke();
                return;
            }

            RefreshDeviceList(devices);

            string defaultDeviceName =
                WebCamUtil.FindName(devices, WebCamKind.WideAngle, true);
            // Cleared so a device from an earlier session cannot remain selected when neither name
            // matches.
            ActiveDevice = null;

            Debug.Log(
                $"InitCamera starting device, " +
                $"saved: {savedDeviceName}, default: {defaultDeviceName}. " +
                $"{devices.Length} devices.");

            if (!string.IsNullOrEmpty(savedDeviceName))
            {
                ChangeActiveDeviceByName(savedDeviceName);
            }

            if (ActiveDevice == null)
            {
                ChangeActiveDeviceByName(defaultDeviceName);
            }

            if (ActiveDevice != null)
            {
                RestartActiveCamera();
            }
            else
            {
                Debug.LogError("InitCamera: Neither saved nor default device was found.");
            }
        }

        /// <summary>
        /// Rebuilds the cache and rebinds ActiveDevice to the newly listed device of the same name.
        /// It clears ActiveDevice when that name is no longer listed, e.g. after the device is
        /// unplugged.
        /// </summary>
        private void RefreshDeviceList([NotNull] IEnumerable<WebCamDevice> devices)
        {
            Debug.Log("Refreshing device list");
            bool foundCurrentDevice = false;

            _devices.Clear();
            foreach (var device in devices)
            {
                Debug.Log(
                    $"Device: {device.name}, front: {device.isFrontFacing}, kind: {device.kind}");

                _devices.Add(device);
                if (ActiveDevice != null && ActiveDevice.Value.name == device.name)
                {
                    Debug.Log($"Found matching current device: {device.name}");
                    ActiveDevice = device;
                    foundCurrentDevice = true;
                }
            }

            if (ActiveDevice != null && !foundCurrentDevice)
            {
                Debug.Log($"Active device missing from webcam list: {ActiveDevice.Value.name}");
                ActiveDevice = null;
            }
        }

        /// <summary>
        /// Returns the cached list itself after refreshing, so later refreshes change what callers
        /// are holding.
        /// </summary>
        [NotNull]
        public IEnumerable<WebCamDevice> GetWebcams()
        {
            RefreshDeviceList(GetWebcamsAndRequestPermissionOnIpad());
            return _devices;
        }

        /// <summary>
        /// Restarts the one selected device. 
        /// </summary>
        /// <returns>
        /// True if restart was successful.
        /// </returns>
        public bool RestartActiveCamera()
        {
            // Any running texture is stopped and destroyed first, which also refreshes the list
            // and may clear an unplugged ActiveDevice.
            StopCamera();

            // With no active device the first listed device is used; false is returned only when
            // the list is empty.
            if (ActiveDevice == null)
            {
                RefreshDeviceList(GetWebcamsAndRequestPermissionOnIpad());
                if (_devices.Count > 0)
                {
                    ActiveDevice = _devices[0];
                }

                if (ActiveDevice == null)
                {
                    return false;
                }
            }

            var device = ActiveDevice.Value;
            Debug.Log($"Starting camera: {device.name} front: {device.isFrontFacing}");
            _webCamTexture = new WebCamTexture(device.name, _requestSize.x, _requestSize.y,
                requestFps);
            _webCamTexture.Play();
            _shouldBePlaying = true;
            // Seeds the stall timer so the timeouts in Update count from the moment the camera
            // started.
            _lastUpdateTimestamp = Time.unscaledTime;
            return true;
        }

        /// <summary>
        /// Names are matched exactly: if several devices share the name the last one wins, and an
        /// unknown or null name leaves ActiveDevice unchanged. A playing camera is restarted to
        /// apply the choice.
        /// </summary>
        public void ChangeActiveDeviceByName([CanBeNull] string deviceName)
        {
            foreach (var device in _devices)
            {
                if (device.name == deviceName)
                {
                    ActiveDevice = device;
                }
            }

            if (_shouldBePlaying)
            {
                RestartActiveCamera();
            }
        }

        /// <summary>
        /// Returns the size of the last resized frame, which has the 4:3 crop applied, not the raw
        /// capture size.
        /// </summary>
        public Vector2Int GetWebcamRealSize()
        {
            if (!_lastResizedTexture)
            {
                return _requestSize;
            }

            return new Vector2Int(_lastResizedTexture.width,
                _lastResizedTexture.height);
        }

        /// <summary>
        /// Does nothing before a texture exists. The list refresh at the end drops ActiveDevice if
        /// its device has vanished.
        /// </summary>
        public void StopCamera()
        {
            if (_webCamTexture == null)
            {
                return;
            }

            Debug.Log("Stopping Camera...");
            _webCamTexture.Stop();
            _shouldBePlaying = false;
            Destroy(_webCamTexture);
            RefreshDeviceList(GetWebcamsAndRequestPermissionOnIpad());
        }

        /// <summary>
        /// Resumes a texture that should be playing but was found stopped after a scene load.
        /// </summary>
        private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            if (_shouldBePlaying && _webCamTexture != null && !_webCamTexture.isPlaying)
            {
                _webCamTexture.Play();
            }
        }

        /// <summary>
        /// Resize and fix webcam image.
        /// </summary>
        /// <returns>
        /// Resized and fixed webcam image in RenderTexture.
        /// This can be deleted once this texture has been processed.
        /// </returns>
        [NotNull]
        private RenderTexture NormalizeWebcam([NotNull] WebCamTexture texture, float targetAspect,
            bool isFrontFacing)
        {
            int width = texture.width;
            int height = texture.height;

            // Frames reported as rotated 90 or 270 degrees are measured with width and height
            // swapped, so the crop is computed for the upright image.
            bool isPortrait = IsPortrait(texture);

            if (isPortrait)
            {
                // Rotated image, represent image as portrait.
                (width, height) = (height, width);
            }

            float currentAspect = width / (float)height;
            int newWidth;
            int newHeight;

            // For example, 1280x720 has an aspect of about 1.78, above 4/3, so it becomes 960x720
            // (720 times 4/3); a narrower image keeps its width and loses rows instead.
            if (currentAspect > targetAspect)
            {
                // Too wide, trim left and right
                newWidth = Mathf.FloorToInt(height * targetAspect);
                newHeight = height;
            }
            else
            {
                // Too tall, trim bottom and top
                newWidth = width;
                newHeight = Mathf.FloorToInt(width / targetAspect);
            }

            int rotation = texture.videoRotationAngle;
            // The rotation angle is negated on Android before the transform is built.
            if (Application.platform == RuntimePlatform.Android)
            {
                rotation = -rotation;
            }

            Matrix4x4 transformMatrix;
            Vector4 textureSt;
            // Portrait frames pass videoVerticallyMirrored and isFrontFacing as the two mirror
            // arguments, and the target aspect first to GetTextureST.
            if (isPortrait)
            {
                transformMatrix = TextureResizer.GetVertTransform(rotation,
                    texture.videoVerticallyMirrored, isFrontFacing);
                textureSt =
                    TextureResizer.GetTextureST(targetAspect, currentAspect,
                        AspectMode.Fill);
            }
            else
            {
                // Landscape frames are mirrored unless the device is front-facing; MirrorInput
                // inverts that, so a front-facing camera with MirrorInput set is mirrored.
                bool mirror = !isFrontFacing;
                if (MirrorInput)
                {
                    mirror = !mirror;
                }

                transformMatrix = TextureResizer.GetVertTransform(rotation,
                    mirror, texture.videoVerticallyMirrored);
                textureSt =
                    TextureResizer.GetTextureST(currentAspect, targetAspect,
                        AspectMode.Fill);
            }

            // The output size is the crop computed above, while the transform and texture ST apply
            // the rotation, the mirroring and the fill crop.
            RenderTexture resizedTexture = _resizer.Resize(texture, newWidth, newHeight,
                false, transformMatrix, textureSt);
            // The resizer output is kept so GetWebcamRealSize can report its size.
            _lastResizedTexture = resizedTexture;
            return resizedTexture;
        }

        private bool IsActiveDeviceKinect()
        {
            // Matching is by substring of the active device name; having no active device counts
            // as no match.
            return ActiveDevice?.name.Contains("Kinect") ?? false;
        }

        private static bool IsPortrait(WebCamTexture texture)
        {
            int angle = texture.videoRotationAngle;
            // Only angles of exactly 90 or 270 degrees count as portrait.
            return angle is 90 or 270;
        }
    }

    /// <summary>
    /// FindName returns a device name, and SelectPreferredIndex ranks candidates by facing and
    /// kind.
    /// </summary>
    public static class WebCamUtil
    {
        /// <summary>
        /// Desired lens kind and facing for device selection.
        /// </summary>
        public readonly struct PreferSpec
        {
            public readonly WebCamKind Kind;
            public readonly bool IsFrontFacing;

            public PreferSpec(WebCamKind kind, bool isFrontFacing)
            {
                Kind = kind;
                IsFrontFacing = isFrontFacing;
            }
        }

        /// <summary>
        /// Find a logical-best match for a webcam device name based on the spec.
        /// </summary>
        /// <returns>
        /// Null if list is either empty or null.
        /// </returns>
        [CanBeNull]
        public static string FindName(
            [CanBeNull] IEnumerable<WebCamDevice> devices, PreferSpec spec = default)
        {
            // Null input gives null, and so does an empty list below.
            if (devices == null)
            {
                return null;
            }

            // A sequence that is not a list is copied once so it can be counted and indexed.
            IList<WebCamDevice> list = devices as IList<WebCamDevice> ?? new List<WebCamDevice>(devices);

            if (list.Count == 0)
            {
                return null;
            }

            // Outside mobile platforms the spec is ignored and the first device is returned.
            if (!Application.isMobilePlatform)
            {
                // Always select first non-mobile platform.
                return list[0].name;
            }

            // On mobile the devices are reduced to (facing, kind) pairs and ranked; the index is
            // never -1 here because the list is not empty.
            var candidates = new (bool, WebCamKind)[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                candidates[i] = (list[i].isFrontFacing, list[i].kind);
            }

            int selectedIdx = SelectPreferredIndex(candidates, spec);
            return list[selectedIdx].name;
        }
        
        [CanBeNull]
        public static string FindName(IEnumerable<WebCamDevice> devices,
            WebCamKind kind, bool isFrontFacing)
        {
            return FindName(devices, new PreferSpec(kind, isFrontFacing));
        }
        
        /// <summary>
        /// Select the best matching candidate index based on the spec.
        /// </summary>
        /// <returns>
        /// Index of the selected candidate, or -1 if candidates is empty.
        /// </returns>
        public static int SelectPreferredIndex(
            IList<(bool isFrontFacing, WebCamKind kind)> candidates,
            PreferSpec spec)
        {
            // Empty input yields -1, which FindName avoids by rejecting empty lists first.
            if (candidates.Count == 0)
                return -1;

            // 1. Exact match: facing + kind
            int exactIndex = -1;

            // 2. Facing-only match
            int facingIndex = -1;

            // 3. Kind-only match
            int kindIndex = -1;

            // Each category keeps only its first match. For a front-facing wide-angle spec and the
            // candidates [back wide-angle, front telephoto, front wide-angle], 2 is returned;
            // without the third entry 1 is returned, because facing outranks kind.
            for (int i = 0; i < candidates.Count; i++)
            {
                var (isFront, kind) = candidates[i];

                bool facingMatch = (isFront == spec.IsFrontFacing);
                bool kindMatch = (kind == spec.Kind);

                if (facingMatch && kindMatch && exactIndex == -1)
                    exactIndex = i;

                if (facingMatch && facingIndex == -1)
                    facingIndex = i;

                if (kindMatch && kindIndex == -1)
                    kindIndex = i;
            }

            // Decide final selection
            if (exactIndex >= 0)
                return exactIndex;

            // With no exact match, a matching facing wins over a matching kind; with neither, the
            // first candidate is used.
            if (facingIndex >= 0)
                return facingIndex;

            if (kindIndex >= 0)
                return kindIndex;

            // 4. Fallback: first candidate
            return 0;
        }
    }
}
