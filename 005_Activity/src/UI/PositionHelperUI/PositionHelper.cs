/*
 * Guides the user into camera framing on a panel that slides in and out. Awake builds the
 * in-position logic from the active scene, stance and device type, and sizes the silhouette from
 * it. When the device-height intro applies and is not yet complete, it also shows the intro video,
 * text and audio. Each frame, UpdateUI waits until the owner's intro flag is set, then reads the
 * position state, recolours the display, refreshes the instruction and starts or stops the
 * countdown on state changes. The countdown's completion event sets Finished, after which only the
 * state and colours keep updating.
 */
using DG.Tweening;
using General;
using General.Attributes;
using General.Extensions;
using InputValvotix;
using InputValvotix.MoveNet;
using UI.General;
using UI.PositionHelperUI.Conditions;
using UI.SkeletonDisplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Globals = General.Globals;
using SceneFlowManager = SceneControllers.SceneFlowManager;
using Sensor = InputValvotix.MoveNet.Sensor;

namespace UI.PositionHelperUI
{
    public class PositionHelper : ValvotixMonoBehaviour
    {
        #region Cached references

        [SerializeField] private Transform _videoFeedDisplayArea;

        [SerializeField] private PositionHelperDisplay _display;

        [SerializeField] private PositionHelperInstructionDisplay _instructionDisplay;

        [SerializeField] private SkeletonOverlay _skeletonOverlay;

        [SerializeField] private CountdownTimerDisplay _countdownDisplay;

        [SerializeField] private PositionHelperAudioCues _audioCues;
        
        [SerializeField] private GameObject _videoPanel;

        /// <summary>
        /// Holds the intro-complete flag read by Awake and UpdateUI; PositionHelperAudioCues sets
        /// such a flag when its intro coroutine ends.
        /// </summary>
        [FindInScene] private SkeletonOverlayPosHelperOwner _skeletonOverlayPosHelperOwner;
        
        #endregion

        #region Locals

        /// <summary>
        /// Starts as NoPlayer so that a first reading of an optimal state counts as a change in
        /// UpdateUI and starts the countdown.
        /// </summary>
        public InPositionState UserInPositionState { get; private set; }
        public bool Finished { get; private set; }

        public Transform VideoFeedDisplayArea => _videoFeedDisplayArea;

        /// <summary>
        /// Resolved through the InputManager singleton on every access; only CheckSensorEnabled
        /// reads it.
        /// </summary>
        private Sensor Sensor => Globals.Singleton<InputManager>.Instance.Sensor;

        #endregion

        #region Logic
        
        private InPositionLogic _inPosLogic;

        /// <summary>
        /// Passed to StartCountdown each time the state changes into one of the two optimal states.
        /// </summary>
        private const int CountdownDuration = 3;
        
        /// <summary>
        /// Set once in Awake. Together with the owner's flag it decides whether UpdateUI does
        /// anything.
        /// </summary>
        private bool _showIntro;

        private const string IpadLowerSurfaceVideoKey = "PosHelper/Instructions/IpadLowerSurfaceVideo";
        private const string IpadNormalSurfaceVideoKey = "PosHelper/Instructions/IpadNormalSurfaceVideo";

        #endregion

        #region Animation

        public const float SlideAnimationTime = 1;
        public const Ease SlideInEase = Ease.OutCubic;
        public const Ease SlideOutEase = Ease.OutCubic;

        [GetComponent]
        private RectTransform _rect;
        
        private Vector3 _originalAnchoredPos;

        #endregion

        #region Unity Lifecycle Methods

        protected override void Awake()
        {
            base.Awake();
            
            UserInPositionState = InPositionState.NoPlayer;
            
            // Must be captured before moving the panel, because SlideOutPosition is computed from
            // this field; read earlier, it would still be the zero default.
            _originalAnchoredPos = _rect.anchoredPosition;
            _rect.anchoredPosition = SlideOutPosition;

            _skeletonOverlay.DrawFace = false;
            
            // Must run before the silhouette values are read a few lines below, since they come
            // from _inPosLogic.
            InitializeLogic();
            
            // The FirstTimeAssessment scene keeps its authored scale; every other scene is scaled
            // by screen shape.
            if (Globals.Singleton<SceneFlowManager>.Instance.GetCurrentSceneName() != "FirstTimeAssessment")
            {
                ScaleForAspectRatio();
            }
            
            float width = _inPosLogic.WidthForSilhouette;
            float y = _inPosLogic.HeadY_ForSilhouette;
            _display.ScaleSilhouetteForTargetPosition(width, y);

            _countdownDisplay.OnCountdownComplete += SetFinished;

            // DEVICE HEIGHT INTRO
            DeviceHeightIntro introHelper = new DeviceHeightIntro();
            // The out value chooses the intro video, text and audio when the intro is shown.
            _showIntro = introHelper.ShouldShowIntro(out Instruction instruction);

            if (!_skeletonOverlayPosHelperOwner.PosHelperIntroComplete && _showIntro)
            {
                // Both low-height instructions share the lower-surface video; any instruction not
                // listed leaves the player with a null clip.
                VideoClip video = instruction switch
                {
                    Instruction.IpadLowHeight => IpadLowerSurfaceVideoKey.GetLocalizedObject<VideoClip>(),
                    Instruction.IpadLowHeightToMarch => IpadLowerSurfaceVideoKey.GetLocalizedObject<VideoClip>(),
                    Instruction.IpadNormalHeight => IpadNormalSurfaceVideoKey.GetLocalizedObject<VideoClip>(),
                    _ => null
                };
                _videoPanel.GetComponentInChildren<VideoPlayer>().clip = video;
                _videoPanel.SetActive(true);
                _instructionDisplay.SetTextForInstruction(instruction);
                // The coroutine plays the intro clip, waits past its length and then sets the
                // owner's flag, which is what releases UpdateUI.
                var routine = _audioCues.PlayIntroClipAndWait(instruction);
                StartCoroutine(routine);
            }
            
            // Runs once now so the first frame already reflects the state, unless the intro gate
            // returns early.
            UpdateUI();
        }

        private void Update()
        {
            UpdateUI();
        }

        #endregion

        #region Initialization

        private void InitializeLogic()
        {
            string activeSceneName = SceneManager.GetActiveScene().name;
            Globals.SimpleStance stance = GlobalBehaviours.Global.UserSettings.Stance;
            bool isLaptop = ApplicationValvotix.IsLaptop;
            _inPosLogic = InPositionLogicFactory.Create(activeSceneName, stance, isLaptop);
            
            _inPosLogic.InstructionStateChangedEvent += _audioCues.UpdateInstructions;
        }

        private void ScaleForAspectRatio()
        {
            const float fourByThree = 4f / 3f;
            const float widescreen = 16f / 9f;
            
            const float ratioForMaxScaling = fourByThree;
            const float ratioForMinScaling = widescreen;
            
            const float maxScale = 1.25f;
            const float minScale = 1f;

            // Worked example: a 1.5556 ratio sits halfway between 4:3 (1.3333) and 16:9 (1.7778),
            // so lerp is 0.5 and the scale is 1.125. Screens narrower than 4:3 get 1.25, and
            // screens wider than 16:9 get 1.0.
            float ratio = (float) Screen.width / Screen.height;
            
            float lerp = Mathf.InverseLerp(ratioForMaxScaling, ratioForMinScaling, ratio);
            lerp = Mathf.Clamp01(lerp);
            
            transform.localScale = Mathf.Lerp(maxScale, minScale, lerp) * Vector3.one;
        }

        #endregion

        #region Update UI

        private void UpdateUI()
        {
            // While the intro is pending, the video panel stays up and no position logic runs.
            if (!_skeletonOverlayPosHelperOwner.PosHelperIntroComplete && _showIntro)
            {
                return;
            }
            
            // Hides the intro video on every frame once the gate has passed.
            _videoPanel.SetActive(false);
            
            // Captured before the new reading so that the countdown reacts only to transitions.
            InPositionState lastUserInPositionState = UserInPositionState;
            
            UserInPositionState = _inPosLogic.DetermineIsInPosition();
            
            _skeletonOverlay.AlphaMultiplier = 0.5f;
            
            _display.UpdateInPosition(UserInPositionState);

            // After the countdown completes, the colours still track the state, but the
            // instruction text and the countdown are frozen.
            if (Finished)
                return;
            
            _instructionDisplay.SetTextForInstruction(_inPosLogic.Instruction);

            // Acts only on changes, so StartCountdown is not called every frame. A move between
            // Optimal and OptimalButUnstable is a change too and calls StartCountdown again.
            if (lastUserInPositionState != UserInPositionState)
            {
                if (UserInPositionState == InPositionState.InPosition_Optimal || UserInPositionState == InPositionState.InPosition_OptimalButUnstable)
                {
                    _countdownDisplay.StartCountdown(CountdownDuration);
                }
                else
                {
                    _countdownDisplay.StopCountdown();
                }
            }
        }

        private void SetFinished()
        {
            Finished = true;
        }

        #endregion

        #region Animation

        private Vector3 SlideInFromOffset
        {
            get
            {
                // The parent canvas is looked up on every access, so each slide uses the canvas
                // height at that moment.
                Canvas canvas = GetComponentInParent<Canvas>();
                if (canvas == null)
                {
                    Debug.LogError("Could not find parent canvas for PositionHelper");
                    return new Vector3(0, -1500, 0); 
                }
                
                float height = canvas.GetComponent<RectTransform>().rect.height;
                // Offsets by one full canvas height, which places the panel just below the visible
                // canvas area.
                return new Vector3(0, -height, 0);
            }
        }

        private Vector3 SlideOutPosition => _originalAnchoredPos + SlideInFromOffset;

        public void SlideIn(TweenCallback onComplete)
        {
            // SetUpdate(true) makes the DOTween tween ignore Time.timeScale, so the slide still
            // runs while the game is paused.
            _rect.DOAnchorPos(_originalAnchoredPos, SlideAnimationTime)
                .SetUpdate(true)
                .SetEase(SlideInEase)
                .OnComplete(onComplete);
            
            _countdownDisplay.SetVisible(false, 0);

            // Only logs a warning; the slide continues whether or not the sensor is updating.
            CheckSensorEnabled();
        }

        public void SlideOut(TweenCallback onComplete)
        {
            _rect.DOAnchorPos(SlideOutPosition, SlideAnimationTime)
                .SetUpdate(true)
                .SetEase(SlideOutEase)
                .OnComplete(onComplete);
        }
        
        public void HideImmediately()
        {
            // Jumps with no tween and no callback.
            _rect.anchoredPosition = SlideOutPosition;
        }

        #endregion

        private void CheckSensorEnabled()
        {
            if (!Sensor.IsUpdateEnabled)
            {
                Debug.LogWarning($"Sensor not enabled during {nameof(PositionHelper)}");
            }
        }
    }
}
