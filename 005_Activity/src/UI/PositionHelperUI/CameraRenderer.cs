/*
 * Runs an on-screen camera panel from hidden, through camera connection, to shutdown.
 * AnimateInRoutine fades the panel in while sliding it from a right-hand offset at collapsed
 * height, then grows it to expanded height. The camera button, or a direct TurnOnCamera call,
 * spawns one display under the container and switches the sensor on. It then polls the
 * InputManager sensor each frame until it connects, reports an error or the timeout runs out.
 * Success shrinks the button away, fades the feed in and raises the first-on or reconnect event;
 * failure undoes all of that and raises the failure event. Position-helper calls go to the
 * optional overlay and do nothing when none is assigned.
 */
using System.Collections;
using General;
using General.Extensions;
using General.Globals;
using General.ProgramLoader;
using UI.PositionHelperUI.Conditions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.iPadSensorUI;
using InputValvotix;
using InputValvotix.MoveNet;

namespace UI.PositionHelperUI
{
    /// <summary>
    /// Feed lifecycle for the onboarding camera panel: turn on, spawn the camera display,
    /// reveal once the camera is live (or tear down on failure), move the panel between
    /// anchors and drive the position helper.
    /// </summary>
    public class CameraRenderer : MonoBehaviour
    {
        [Header("Layout / reveal")]
        [SerializeField] private RectTransform _rootRect;         // the sensor panel
        [SerializeField] private CanvasGroup _canvasGroup;        // whole-panel fade
        [SerializeField] private float _collapsedHeight = 200f;   // default strip the panel returns to
        [SerializeField] private float _expandedHeight = 775f;    // open height while the camera is on
        [SerializeField] private float _slideDistance = 60f;      // horizontal offset for the slide-in
        [SerializeField] private float _fadeDuration = 0.3f;      // panel fade; feed reveal uses the same
        [SerializeField] private float _expandDuration = 0.35f;   // height expand / collapse
        /// <summary>
        /// Counted by adding Time.deltaTime each polled frame, so it is in scaled game seconds; at
        /// 60 fps the default of 10 allows about 600 checks.
        /// </summary>
        [SerializeField] private float _connectTimeout = 10f;     // fail fast rather than hang

        [Header("Camera feed")]
        [SerializeField] private RectTransform _displayContainer; // placeholder holding the feed + skeleton
        [SerializeField] private CameraDisplayController _cameraDisplayPrefab;
        [SerializeField] private CanvasGroup _feedCanvasGroup;    // fades the feed in at the end

        [Header("Controls")]
        [SerializeField] private Button _cameraButton;            // the "turn on camera" button
        [SerializeField] private GameObject _cameraSelectRoot;    // dropdown only shown on laptop
        [SerializeField] private CameraSourceDropdown _cameraSourceDropdown;
        [SerializeField] private SkeletonDisplay.SkeletonOverlay _skeletonOverlay;
        [SerializeField] private PositionHelperOverlay _positionHelper;

        [Header("Reposition (onboarding cascade)")]
        [SerializeField] private float _centerAnchorX = 0.5f;     // anchor x when centered
        [SerializeField] private float _rightAnchorX = 0.75f;     // anchor x when moved right
        [SerializeField] private float _leftAnchorX = 0.25f;      // anchor x when moved left
        [SerializeField] private float _moveDuration = 0.5f;      // horizontal slide duration
        /// <summary>
        /// Resting anchored position, read once by CacheStart; every slide-in, slide-out and
        /// ResetAndHide returns the panel to this point.
        /// </summary>
        private Vector2 _startPos;
        private bool _startCached;

        /// <summary>
        /// The spawned display instance; null means none exists, and DestroyDisplay always sets it
        /// back to null.
        /// </summary>
        private CameraDisplayController _display;
        /// <summary>
        /// Starts at one until CacheStart reads the real scale; RestoreCameraButton writes this
        /// back after HideCameraButton has shrunk the button to zero.
        /// </summary>
        private Vector3 _cameraButtonStartScale = Vector3.one;
        /// <summary>
        /// True from TurnOnCamera until the poll ends either way or ResetToPreOn runs; while set,
        /// further TurnOnCamera calls return at once, so a double press never starts two polls.
        /// </summary>
        private bool _connecting;

        // Separates the first successful camera-on from later reconnects.
        private bool _hasTurnedOnOnce;

        public UnityEngine.UI.Button CameraButton => _cameraButton;

        /// <summary>Seconds the panel size/slide animations take, so a caller can sequence after them.</summary>
        public float MoveDuration => _moveDuration;

        /// <summary>
        /// Raised only for the first successful connection since this instance was created or since
        /// ResetAndHide last cleared the flag.
        /// </summary>
        public event System.Action OnCameraOn;
        /// <summary>Camera turned on after having been on before.</summary>
        public event System.Action OnCameraReconnected;
        /// <summary>
        /// Raised after the display is destroyed, the button restored and the sensor switched off.
        /// </summary>
        public event System.Action OnCameraFailed;

        /// <summary>
        /// The click listener is added here once per instance, so it is never duplicated across
        /// enable cycles; skeletons start hidden until ShowSkeleton turns them on.
        /// </summary>
        private void Awake()
        {
            CacheStart();
            if (_cameraButton != null)
            {
                _cameraButton.onClick.AddListener(TurnOnCamera);
            }

            if (_cameraSelectRoot != null)
            {
                _cameraSelectRoot.SetActive(ApplicationValvotix.IsLaptop);
            }

            if (_skeletonOverlay != null)
            {
                _skeletonOverlay.ShowSkeletons = false;
            }
        }

        public void ShowSkeleton(bool show)
        {
            if (_skeletonOverlay != null)
            {
                _skeletonOverlay.ShowSkeletons = show;
            }
        }

        public bool HasPositionHelper => _positionHelper != null;
        /// <summary>
        /// False both when no overlay is assigned and when the overlay has not finished.
        /// </summary>
        public bool PositionHelperFinished => _positionHelper != null && _positionHelper.Finished;

        public void BeginPositionHelper(bool allowCountdown = true) =>
            BeginPositionHelper(PositionHelperOverlay.LogicMode.DefaultStanding, allowCountdown);

        public void BeginPositionHelper(PositionHelperOverlay.LogicMode mode, bool allowCountdown)
        {
            _positionHelper?.Begin(mode, allowCountdown);
        }

        public void AllowPositionHelperCountdown()
        {
            _positionHelper?.AllowCountdown();
        }

        public void SuppressPositionHelperCues(bool suppress)
        {
            _positionHelper?.SuppressCues(suppress);
        }

        public void MutePositionHelperAlignCue(float seconds)
        {
            _positionHelper?.MuteAlignCueFor(seconds);
        }

        /// <summary>
        /// Subscriptions are passed straight to the overlay's event; with no overlay assigned, add
        /// and remove drop the handler silently, so it is never called.
        /// </summary>
        public event System.Action OnPositionHelperEnteredPosition
        {
            add { if (_positionHelper != null) { _positionHelper.OnEnteredPosition += value; } }
            remove { if (_positionHelper != null) { _positionHelper.OnEnteredPosition -= value; } }
        }

        public void EndPositionHelper()
        {
            _positionHelper?.End();
        }

        /// <summary>
        /// The static Suppressed flags of the permission prompt and the webcam error panel stay set
        /// for as long as this component is enabled; OnDisable clears them again.
        /// </summary>
        private void OnEnable()
        {
            CameraPermissionPrompt.Suppressed = true;
            BrowserSensorUI.WebcamErrorPanel.Suppressed = true;

            if (_cameraSourceDropdown != null)
            {
                // Subscribing here and unsubscribing in OnDisable keeps exactly one handler per
                // enabled period.
                _cameraSourceDropdown.CameraSelected += HandleCameraSelectionChanged;
            }
        }

        private void OnDisable()
        {
            CameraPermissionPrompt.Suppressed = false;
            BrowserSensorUI.WebcamErrorPanel.Suppressed = false;

            if (_cameraSourceDropdown != null)
            {
                _cameraSourceDropdown.CameraSelected -= HandleCameraSelectionChanged;
            }
        }

        /// <summary>
        /// A different webcam switches the sensor off first, then returns the panel to its pre-on
        /// state, so the user must press the camera button again.
        /// </summary>
        private void HandleCameraSelectionChanged()
        {
            global::General.SensorRelatedSettings.SetSensorStateAndSettings(false);
            ResetToPreOn();
        }

        /// <summary>
        /// Only the first call records anything. The later calls at the start of each animation
        /// make sure the start is captured before any offset is applied, even if Awake has not yet
        /// run.
        /// </summary>
        private void CacheStart()
        {
            if (_startCached)
            {
                return;
            }

            // _rootRect has no null check here or in the animations, so it must be assigned.
            _startPos = _rootRect.anchoredPosition;
            if (_cameraButton != null)
            {
                _cameraButtonStartScale = _cameraButton.transform.localScale;
            }

            _startCached = true;
        }

        /// <summary>
        /// Activates the panel at the given anchor (center by default), fades and slides it
        /// in at its collapsed height with the feed hidden, then expands it to full height.
        /// </summary>
        public IEnumerator AnimateInRoutine(float? anchorX = null)
        {
            CacheStart();

            gameObject.SetActive(true);
            _rootRect.gameObject.SetActive(true);

            // The anchor is set first, so offsetPos is relative to the new anchor. For example,
            // start (0,-100) with slide 60 gives (60,-100). Over 0.3 s the panel moves back to
            // (0,-100) while alpha goes from 0 to 1, then its height grows from 200 to 775 over
            // 0.35 s.
            SetAnchorX(anchorX ?? _centerAnchorX);
            Vector2 offsetPos = _startPos + Vector2.right * _slideDistance;
            _canvasGroup.alpha = 0f;
            _rootRect.anchoredPosition = offsetPos;
            _rootRect.SetHeight(_collapsedHeight);
            // The feed stays transparent until WaitForCameraThenReveal fades it in after the
            // connection succeeds.
            if (_feedCanvasGroup != null)
            {
                _feedCanvasGroup.alpha = 0f;
            }

            yield return FadeAndSlide(_canvasGroup, 0f, 1f, _rootRect, offsetPos, _startPos, _fadeDuration);
            yield return ExpandHeight(_rootRect, _collapsedHeight, _expandedHeight, _expandDuration);
        }

        public void TurnOnCamera()
        {
            if (_connecting)
            {
                return;
            }

            // The display is spawned before the sensor is switched on, and the poll starts last,
            // so it sees the sensor already enabled.
            _connecting = true;
            EnsureDisplaySpawned();
            SensorRelatedSettings.SetSensorStateAndSettings(true);
            StartCoroutine(WaitForCameraThenReveal());
        }

        // Spawned only when none exists, so repeated turn-ons don't stack displays.
        private void EnsureDisplaySpawned()
        {
            if (_display != null)
            {
                return;
            }

            if (_cameraDisplayPrefab == null || _displayContainer == null)
            {
                Debug.LogError("CameraRenderer is missing its Camera Display prefab or container.");
                return;
            }

            _display = Instantiate(_cameraDisplayPrefab, _displayContainer);
        }

        private IEnumerator WaitForCameraThenReveal()
        {
            Sensor sensor = Singleton<InputManager>.Instance.Sensor;
            float elapsed = 0f;

            while (elapsed < _connectTimeout)
            {
                // Connection is checked before error, so a sensor reporting both in the same frame
                // counts as connected.
                if (sensor.IsConnected)
                {
                    // Started as a separate coroutine, so the button shrink and the feed fade run
                    // side by side, both over _fadeDuration.
                    StartCoroutine(HideCameraButton());
                    yield return Fade(_feedCanvasGroup, 1f, _fadeDuration);
                    // Cleared only after the fade completes, so TurnOnCamera calls during the fade
                    // are ignored.
                    _connecting = false;
                    if (_hasTurnedOnOnce)
                    {
                        OnCameraReconnected?.Invoke();
                    }
                    else
                    {
                        _hasTurnedOnOnce = true;
                        OnCameraOn?.Invoke();
                    }
                    yield break;
                }

                if (sensor.IsErrored)
                {
                    break;
                }

                elapsed += Time.deltaTime;
                yield return null;
            }

            // Timed out or errored: tear the display back down so the placeholder stays empty
            _connecting = false;
            DestroyDisplay();
            if (_feedCanvasGroup != null)
            {
                _feedCanvasGroup.alpha = 0f;
            }
            RestoreCameraButton();
            SensorRelatedSettings.SetSensorStateAndSettings(false);
            OnCameraFailed?.Invoke();
        }

        private IEnumerator HideCameraButton()
        {
            if (_cameraButton == null)
            {
                yield break;
            }

            // Made non-interactable first, so clicks during the shrink are ignored.
            _cameraButton.interactable = false;
            Transform t = _cameraButton.transform;
            Vector3 from = t.localScale;
            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                t.localScale = Vector3.Lerp(from, Vector3.zero, k);
                yield return null;
            }
            // Mathf.SmoothStep clamps its input, so the loop already ends at zero; this assignment
            // covers a _fadeDuration of zero or less, where the loop never runs.
            t.localScale = Vector3.zero;
            _cameraButton.gameObject.SetActive(false);
        }

        public void ResetToPreOn()
        {
            // Stops every coroutine started on this component, including the poll, the button
            // shrink and any anchor slide. Sensor state, panel position and _hasTurnedOnOnce are
            // left as they are, so a later connection raises OnCameraReconnected.
            StopAllCoroutines();
            _connecting = false;
            DestroyDisplay();
            if (_feedCanvasGroup != null)
            {
                _feedCanvasGroup.alpha = 0f;
            }
            RestoreCameraButton();
        }

        public void MoveToRight()
        {
            // Returns at once; callers that must act after the slide can wait MoveDuration
            // seconds.
            AnimateAnchorX(_rightAnchorX);
        }

        public void MoveToCenter()
        {
            AnimateAnchorX(_centerAnchorX);
        }

        /// <summary>Left resting anchor, for callers sequencing after MoveToRight.</summary>
        public float LeftAnchorX => _leftAnchorX;

        /// <summary>
        /// Final shutdown: fold the panel back to its collapsed strip and slide it out,
        /// then tear the feed down and deactivate the object.
        /// </summary>
        public IEnumerator AnimateOutRoutine()
        {
            CacheStart();

            // Shrinks from whatever height the panel currently has, so it works after a partial
            // expand. It then fades out while sliding right by _slideDistance from the current
            // position.
            yield return ExpandHeight(_rootRect, _rootRect.rect.height, _collapsedHeight, _expandDuration);
            yield return FadeAndSlide(_canvasGroup, 1f, 0f, _rootRect, _rootRect.anchoredPosition, _startPos + Vector2.right * _slideDistance, _fadeDuration);

            DestroyDisplay();
            if (_feedCanvasGroup != null)
            {
                _feedCanvasGroup.alpha = 0f;
            }
            // Deactivating runs OnDisable, which clears the suppression flags and unsubscribes
            // from the dropdown. The sensor itself is not switched off here.
            gameObject.SetActive(false);
        }

        private void AnimateAnchorX(float targetX)
        {
            CacheStart();
            // The slide runs on this component, so ResetToPreOn or deactivation stops it part-way.
            StartCoroutine(AnchorXRoutine(targetX));
        }

        /// <summary>
        /// Setting min and max x to the same value pins the panel horizontally to one point of its
        /// parent; the y anchors are left as they are.
        /// </summary>
        private void SetAnchorX(float x)
        {
            Vector2 anchorMin = _rootRect.anchorMin;
            Vector2 anchorMax = _rootRect.anchorMax;
            anchorMin.x = x;
            anchorMax.x = x;
            _rootRect.anchorMin = anchorMin;
            _rootRect.anchorMax = anchorMax;
        }

        /// <summary>
        /// Min and max are each interpolated from their own current values, so if they differ they
        /// both converge on targetX by the end.
        /// </summary>
        private IEnumerator AnchorXRoutine(float targetX)
        {
            Vector2 anchorMin = _rootRect.anchorMin;
            Vector2 anchorMax = _rootRect.anchorMax;
            float fromMin = anchorMin.x;
            float fromMax = anchorMax.x;

            float elapsed = 0f;
            while (elapsed < _moveDuration)
            {
                elapsed += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, elapsed / _moveDuration);
                anchorMin.x = Mathf.Lerp(fromMin, targetX, k);
                anchorMax.x = Mathf.Lerp(fromMax, targetX, k);
                _rootRect.anchorMin = anchorMin;
                _rootRect.anchorMax = anchorMax;
                yield return null;
            }

            // Snaps exactly to the target, which also covers a _moveDuration of zero or less.
            anchorMin.x = targetX;
            anchorMax.x = targetX;
            _rootRect.anchorMin = anchorMin;
            _rootRect.anchorMax = anchorMax;
        }

        /// <summary>
        /// Leaves the panel fully visible at its start position, centred and at expanded height,
        /// with the feed cleared. Clearing _hasTurnedOnOnce makes the next connection raise
        /// OnCameraOn again.
        /// </summary>
        public void ResetAndHide()
        {
            ResetToPreOn();
            _hasTurnedOnOnce = false;
            ShowSkeleton(false);
            _canvasGroup.alpha = 1f;
            _rootRect.anchoredPosition = _startPos;
            SetAnchorX(_centerAnchorX);
            _rootRect.SetHeight(_expandedHeight);
        }

        private void DestroyDisplay()
        {
            if (_display == null)
            {
                return;
            }
            Destroy(_display.gameObject);
            _display = null;
        }

        private void RestoreCameraButton()
        {
            if (_cameraButton == null)
            {
                return;
            }
            // Brings back all three changes HideCameraButton made: active state, scale and
            // interactable.
            _cameraButton.gameObject.SetActive(true);
            _cameraButton.transform.localScale = _cameraButtonStartScale;
            _cameraButton.interactable = true;
        }

        /// <summary>
        /// Eases with SmoothStep: at duration 0.3 and elapsed 0.075, t is 0.25 and k is 3·0.0625 −
        /// 2·0.015625 = 0.15625. The last assignments guarantee exact end values even when the loop
        /// never runs.
        /// </summary>
        private static IEnumerator FadeAndSlide(CanvasGroup group, float alphaFrom, float alphaTo, RectTransform rect, Vector2 posFrom, Vector2 posTo, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                group.alpha = Mathf.Lerp(alphaFrom, alphaTo, k);
                rect.anchoredPosition = Vector2.Lerp(posFrom, posTo, k);
                yield return null;
            }
            group.alpha = alphaTo;
            rect.anchoredPosition = posTo;
        }

        private static IEnumerator ExpandHeight(RectTransform rect, float from, float to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                rect.SetHeight(Mathf.Lerp(from, to, k));
                yield return null;
            }
            rect.SetHeight(to);
        }

        /// <summary>
        /// A null group is skipped without waiting. The fade starts from the group's current alpha,
        /// so calling it part-way through another fade continues smoothly.
        /// </summary>
        private static IEnumerator Fade(CanvasGroup group, float to, float duration)
        {
            if (group == null)
            {
                yield break;
            }

            float from = group.alpha;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                group.alpha = Mathf.Lerp(from, to, k);
                yield return null;
            }
            group.alpha = to;
        }
    }
}
