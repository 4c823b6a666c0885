/*
 * A squat gate on the slalom course. Update skips the first frame and on the second sets the
 * gate's angled root between two ground raycasts and grounds the side trees. From the next frame
 * on, while its instructions are visible, it fills an arrow with the current squat amount and
 * swaps in a check mark once that reaches 0.99. Calling ReportObstacleSucceeded or
 * ReportObstacleFailed turns off CanScore; failure also breaks the tree and plays a pitch-varied
 * sound. Reset restores the UI and scoring and schedules the animator reset for the next grounded
 * Update.
 */
using DG.Tweening;
using General;
using General.Attributes;
using General.Extensions;
using GlobalBehaviours;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static General.Globals.UserStanceExtensions;

namespace Activity.SlalomEasy
{
    public class SquatObstacle : ValvotixMonoBehaviour
    {
        [FindInScene] private SlalomEasyInput _input;
        [FindInScene] private Sound.SlalomPromptControl _promptControl;
        [SerializeField] private Transform _angleRoot;
        [SerializeField] private CanvasGroup _instructionGroup;
        [SerializeField] private Image _arrowBack;
        [SerializeField] private Image _arrowFill;
        [SerializeField] private Image _checkMark;
        [SerializeField] private Animator _treeAnimator;
        [SerializeField] private AudioSource _treeBreakAudio;
        [SerializeField] private Transform _sideTreesRoot;
        [SerializeField] private TMP_Text _instructionText;
        private bool _instructionsVisible;
        private bool _grounded;
        private bool _isFirstFrame = true;
        private bool _resetAnimator;
        private Transform _cachedTransform;
        private static readonly int TreeBreakParameterId = Animator.StringToHash("Broken");
        /// <summary>
        /// A confirmed squat is lost only below this level, leaving a gap under the 0.99 entry
        /// point: 0.95 stays confirmed, 0.89 drops it.
        /// </summary>
        private const float SquatStickiness = 0.9f;
        private const string LeanForwardTextKey = "Slalom/LeanForward";
        private const string TreeBreakParameter = "Broken";

        public bool CanScore { get; private set; } = true;
        
        public bool IsPlayerSquattingEnough { get; private set; }
        
        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();
            _cachedTransform = transform;
            Reset();
        }

        protected override void Start()
        {
            base.Start();
            // Sitting users get the localized lean-forward text instead.
            if (Global.UserSettings.Stance.IsSitting())
            {
                _instructionText.text = LeanForwardTextKey.GetLocalizedText();
            }
        }

        #endregion

        #region Public Methods

        public void SetInstructionsVisible(bool visible, float fadeTime = 0f)
        {
            _instructionsVisible = visible;
            // Stops any running fade so an earlier tween cannot keep changing alpha after this
            // call.
            _instructionGroup.DOKill();
            _instructionGroup.DOFade(visible ? 1 : 0, fadeTime);
            
            // The prompt plays on every call that shows the instructions, including repeated
            // trigger entries.
            if (visible)
            {
                _promptControl.PlaySquatObstacleAudioPrompt();
            }
        }

        public void Reset()
        {
            SetInstructionsVisible(false, 0f);
            IsPlayerSquattingEnough = false;
            _checkMark.enabled = false;
            _arrowFill.enabled = true;
            _arrowBack.enabled = true;
            // Reset runs from Awake, so the animator reset is applied later in Update, after
            // grounding.
            _resetAnimator = true;
            CanScore = true;
        }

        private void Update()
        {
            // Grounding happens on the second Update and the squat UI only from the third onward.
            if (_isFirstFrame)
            {
                _isFirstFrame = false;
                return;
            }
            
            if (!_grounded)
            {
                GroundObstacle();
                _grounded = true;
                return;
            }

            if (_resetAnimator)
            {
                _treeAnimator.SetBool(TreeBreakParameterId, false);
                _resetAnimator = false;
            }

            ShowSquatUI();
        }
        
        #endregion

        #region Methods
        
        private void ShowSquatUI()
        {
            if (!_instructionsVisible)
            {
                return;
            }

            float squatQuanitity = _input.GetCurrentSquatAmount();
            _arrowFill.fillAmount = squatQuanitity;
            if (!IsPlayerSquattingEnough)
            {
                _arrowFill.fillAmount = squatQuanitity;
                // Reaching 0.99 confirms the squat; the input lock is set only if the input is not
                // already locked.
                if (squatQuanitity >= 0.99)
                {
                    IsPlayerSquattingEnough = true;
                    _checkMark.enabled = true;
                    _arrowFill.enabled = false;
                    _arrowBack.enabled = false;
                    if (!_input.IsSquatLocked)
                    {
                        _input.SetSquatLocked(true);
                        return;
                    }
                }
            }
            else if (squatQuanitity < SquatStickiness)
            {
                IsPlayerSquattingEnough = false;
                _checkMark.enabled = false;
                _arrowFill.enabled = true;
                _arrowBack.enabled = true;
            }
        }

        private void GroundObstacle()
        {
            // The root's local x is its offset from the pole; the two ground points mirror it at
            // plus and minus x along the gate's right axis.
            float xRelativeToAxis = _angleRoot.localPosition.x;
            Vector3 pole = transform.position;
            Vector3 right = _cachedTransform.right;
            Vector3 toLeftAxis = pole - right * xRelativeToAxis;
            Vector3 toRightAxis = pole + right * xRelativeToAxis;
            // Rays start 10 units above and reach 30 down, so ground between 10 above and 20 below
            // is found; a miss keeps the unadjusted point.
            Ray toLeftRay = new Ray(toLeftAxis + Vector3.up * 10f, Vector3.down);
            Ray toRightRay = new Ray(toRightAxis + Vector3.up * 10f, Vector3.down);
            
            if (Physics.Raycast(toLeftRay, out RaycastHit toLeftHit, 30f, (int)SlalomEasyGameControl.GroundLayer))
            {
                toLeftAxis = toLeftHit.point;
            }
               
            if (Physics.Raycast(toRightRay, out RaycastHit toRightHit, 30f, (int)SlalomEasyGameControl.GroundLayer))
            {
                toRightAxis = toRightHit.point;
            }

            const float toMiddleHeight = 2.8f;
            toLeftAxis.y += toMiddleHeight;
            toRightAxis.y += toMiddleHeight;
            
            // Placed at the right point and aimed at the left, so the root follows the slope
            // between them.
            _angleRoot.position = toRightAxis;
            _angleRoot.LookAt(toLeftAxis);
            
            // Roll is cleared, keeping only pitch and yaw from LookAt.
            Vector3 angle = _angleRoot.localEulerAngles;
            angle = new Vector3(angle.x, angle.y, 0);
            _angleRoot.localEulerAngles = angle;

            if (_sideTreesRoot == null)
            {
                return;
            }
            
            foreach (Grounder grounder in _sideTreesRoot.GetComponentsInChildren<Grounder>())
            {
                // Each side tree gets a random yaw before being grounded.
                grounder.transform.eulerAngles = new Vector3(0,Random.Range(0f, 360f),0);
                grounder.Ground(SlalomEasyGameControl.GroundLayer);
            }
        }
        
        public void ReportObstacleSucceeded()
        {
            CanScore = false;
        }

        public void ReportObstacleFailed()
        { 
            _treeAnimator.SetBool(TreeBreakParameterId, true);
            // Random pitch between 0.8 and 1.2 varies the break sound.
            _treeBreakAudio.pitch = Random.Range(0.8f, 1.2f);
            _treeBreakAudio.Play();
            CanScore = false;
        }
        
        #endregion
    }
}
