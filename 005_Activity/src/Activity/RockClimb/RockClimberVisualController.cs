/*
 * Drives the climber avatar's presentation from the climber's state and the tracked body. Awake
 * initializes the PlayerAvatarManager, gathers the IK controller, rig, animator and avatar
 * controller from it, and subscribes to animator callbacks that record where the animation puts
 * the feet. Callers then use it each frame to map skeleton arm poses onto the IK hands and plant
 * the feet on ledges. It also runs one-off effects: a hop to the climber's position, a wobble
 * warning timed from StartWobbling, a ragdoll fall, and a scripted climb-up that suspends input
 * and IK until it ends. _lastPosition links successive PlaceFeetOnLedge calls.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Vectrosity;
using General;
using General.Avatars;
using General.Attributes;
using General.Globals;
using General.Localization;
using Activity.General;
using InputValvotix;
using InputValvotix.MoveNet;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Activity.RockClimb
{
    public class RockClimberVisualController : ValvotixMonoBehaviour
    {
        [GetComponent] private RockClimberController _rockClimber;
        [FindInScene] private DirectionalNotifier _directionalNotifier;
        [GetComponent] private LedgeTraverser _ledgeTraverser;
        private PlayerAvatarManager _avatarManager;
        private AnimatorIKController _IKController;
        private CharacterRig _character;
        private Animator _climbAnimator;
        private RockClimbAvatarController _avatarController;
        
        private Vector3 _leftIKHandRestPosition;
        private Vector3 _rightIKHandRestPosition;
        private Vector3 leftFootPosAnim = Vector3.zero;
        private Vector3 rightFootPosAnim = Vector3.zero;

        private readonly float _movementUntilStepSound = 1.75f;
        [SerializeField] private float _handDistanceScalar = 2f;
        [SerializeField] private SoundEffectController _stepSoundController;
        private float _accumulatedMovement;

        private float _armLength;
        private float _foreArmLength;
        private float _totalArmLength;

        [SerializeField] private float _climbUpTime = 1f;
        [SerializeField] private AnimationCurve _climbCurve;
        [SerializeField] private SoundEffectController _climbSoundEffects;

        private bool _isWobbling;
        private float _wobbleStartTime;

        public AnimatorIKController IKController => _IKController;
        public bool IsFalling { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            _avatarManager = GetComponentInChildren<PlayerAvatarManager>();
            _avatarManager.Initialize();
            _IKController = _avatarManager.GetComponentInChildren<AnimatorIKController>();
            _character = _avatarManager.GetComponentInChildren<CharacterRig>();
            _climbAnimator = _avatarManager.GetComponentInChildren<Animator>();
            _avatarController = _avatarManager.GetComponentInChildren<RockClimbAvatarController>();

            _IKController.AnimatorMovedEvent += CharacterAnimationUpdated;
            _IKController.AnimatorIKEvent += CharacterAnimationIKProccessing;

            // The foot IK targets move to this object's parent, so moving the climber does not
            // drag the planted feet along. AttachLegs can change that parent later.
            _IKController.LeftFoot.Transform.parent = transform.parent;
            _IKController.RightFoot.Transform.parent = transform.parent;
            
            // Local rest poses for PlaceHandsAtRest, captured before any arm alignment moves the
            // targets.
            _leftIKHandRestPosition = _IKController.LeftHand.Transform.localPosition;
            _rightIKHandRestPosition = _IKController.RightHand.Transform.localPosition;
            
            InitializeCharacterLimbDistances();

            // Seeds the sidestep delta so the first PlaceFeetOnLedge call does not see a jump from
            // the origin.
            _lastPosition = _rockClimber.Position;
        }

        
        // ------ IK STUFF -----------------
        private void CharacterAnimationUpdated()
        {
            // Both animator callbacks store where the animation puts the feet, and
            // PlaceFeetOnLedge reads these as the starting points to snap onto ledges.
            leftFootPosAnim = _character.CharacterLeftFoot.position;
            rightFootPosAnim = _character.CharacterRightFoot.position;
        }
        
        private void CharacterAnimationIKProccessing(int layer)
        {
            leftFootPosAnim = _character.CharacterLeftFoot.position;
            rightFootPosAnim = _character.CharacterRightFoot.position;
        }
        
        private void InitializeCharacterLimbDistances()
        {
            // The lengths come from the right arm's current pose and are used for both arms.
            var rightArmVector = _character.CharacterRightElbow.position - _character.CharacterRightShoulder.position;
            var rightForeArmVector = _character.CharacterRightHand.position - _character.CharacterRightElbow.position;
            
            _armLength = rightArmVector.magnitude;
            _foreArmLength = rightForeArmVector.magnitude;
            _totalArmLength = _armLength + _foreArmLength;
        }
    
        public void AlignCharacterArmsWithSkeleton()
        {
            AlignHandWithPose(
                _character.CharacterLeftShoulder,
                _IKController.LeftHand.Transform,
                _IKController.LeftElbow.Transform,
            InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.WristLeft),
                InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.ElbowLeft),
                InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderLeft),
                true
            );
            
            AlignHandWithPose(
                _character.CharacterRightShoulder,
                _IKController.RightHand.Transform, 
                _IKController.RightElbow.Transform,
                InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.WristRight), 
                InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.ElbowRight), 
                InputManager.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderRight), 
                false
            );
        }

        /// <summary>
        /// Keeps the tracked arm directions but uses the character's limb lengths. The elbow goes
        /// from the character's shoulder along shoulder-to-elbow by _armLength, and the hand goes
        /// from there along elbow-to-hand by _foreArmLength, then 0.1 forward. armVec holds
        /// elbow-to-hand and foreArmVec holds shoulder-to-elbow.
        /// </summary>
        public void AlignHandWithPose(Transform characterShoulder, Transform handLimb, Transform elbowLimb, Vector3 hand, Vector3 elbow, Vector3 shoulder, bool leftHand)
        {
            var handVec = hand - shoulder;
            var armVec = hand - elbow;
            var foreArmVec = elbow - shoulder;
            
            // if the hand moves drastically down while climb (AKA they're hanging)
            var handDirAngle = Vector3.Angle(handVec, Vector3.down); 
            // A hand pointing within 50 degrees of straight down, such as an arm hanging at about
            // 0 degrees, or any active climb turns this arm's IK off and leaves the animation in
            // control. A raised arm at 90 degrees while not climbing turns it on.
            if(handDirAngle < 50f || _rockClimber.IsClimbing)
            {
                if(leftHand)
                {
                    _IKController.LeftHand.Enabled = false;
                    _IKController.LeftElbow.Enabled = false;
                }
                else
                {
                    _IKController.RightHand.Enabled = false;
                    _IKController.RightElbow.Enabled = false;
                }
            }
            else
            {
                if(leftHand)
                {
                    _IKController.LeftHand.Enabled = true;
                    _IKController.LeftElbow.Enabled = true;
                }
                else
                {
                    _IKController.RightHand.Enabled = true;
                    _IKController.RightElbow.Enabled = true;
                }
            }

            var newHandVec = handVec * _handDistanceScalar;
            newHandVec = newHandVec.normalized * Mathf.Clamp(newHandVec.magnitude, 0f, _totalArmLength);
            
            var newElbow = characterShoulder.position + foreArmVec.normalized * _armLength;
            var newHand = newElbow + armVec.normalized * _foreArmLength;
            
            newHand = newHand + _character.Character.forward * 0.1f;
            
            handLimb.position = newHand;
            elbowLimb.position = newElbow;
        }
        
        public void PlaceHandsAtRest()
        {
            _IKController.LeftHand.Transform.localPosition = _leftIKHandRestPosition;
            _IKController.RightHand.Transform.localPosition = _rightIKHandRestPosition;
        }

        public void PlaceFeetOnLedge(Vector3 position)
        {
            SetFootIKTracking(true);
            
            var climberOffset = new Vector3(0f, 0.1f, 0f);
            var footPos = new Vector3(leftFootPosAnim.x, leftFootPosAnim.y, leftFootPosAnim.z);
            var footPosRight = new Vector3(rightFootPosAnim.x, rightFootPosAnim.y, rightFootPosAnim.z);

            // Each foot snaps onto the ledge nearest its animated position, falling back to the
            // climber's current ledge when the traverser finds none, and is then raised 0.1.
            var closestLeftLedge = _ledgeTraverser.GetClosestLedgeToPoint(leftFootPosAnim);
            var closestRightLedge = _ledgeTraverser.GetClosestLedgeToPoint(rightFootPosAnim);

            if (closestLeftLedge == null)
            {
                closestLeftLedge = _rockClimber.CurrentLedge;
            }

            if (closestRightLedge == null)
            {
                closestRightLedge = _rockClimber.CurrentLedge;
            }

            var leftPos = closestLeftLedge.ClampPositionToLedge(footPos);
            var rightPos = closestRightLedge.ClampPositionToLedge(footPosRight);
            
            _IKController.LeftFoot.Transform.position = leftPos + climberOffset;
            _IKController.RightFoot.Transform.position = rightPos + climberOffset;
            
            var movement = _rockClimber.LateralBodyInputMapper.xDelta;
            
            // Add legfootik gradual weight changes
            _IKController.LeftFoot.Strength = _climbAnimator.GetFloat("LeftFootIK");
            _IKController.RightFoot.Strength = _climbAnimator.GetFloat("RightFootIK");
            
            // Foot strengths follow the animator's LeftFootIK and RightFootIK values, while knee
            // hints are switched off.
            _IKController.LeftKnee.Enabled = false;
            _IKController.RightKnee.Enabled = false;
            
            var movementDelta = _rockClimber.Position.x - _lastPosition.x;
            // Horizontal motion since the previous call is scaled so that 0.005 units gives a full
            // sidestep; a 0.0025 move gives 0.5. The animator value then eases toward it at six
            // times deltaTime per call.
            var lerp = Mathf.Clamp(movementDelta / 0.005f, -1f, 1f);
            _climbAnimator.SetFloat("Sidestep", Mathf.Lerp(_climbAnimator.GetFloat("Sidestep"), lerp, Time.deltaTime * 6f));
            
            var maxAnimationSpeed = 3f;
            // Speed grows with the lateral input at 3 per 0.01 units and is limited to 1..3. An
            // xDelta of 0.002 gives 0.6 and is raised to 1, while 0.005 gives 1.5.
            _climbAnimator.SetFloat("Speed", Mathf.Clamp(Mathf.Abs(movement) / 0.01f * maxAnimationSpeed, 1f, maxAnimationSpeed));
            
            var movementAmount = Mathf.Abs(movementDelta);
            _accumulatedMovement += movementAmount;
            // A step sound plays each time accumulated horizontal travel passes 1.75 units. The
            // counter resets even when playback throws, so a failing sound does not retry every
            // frame.
            if (_accumulatedMovement > _movementUntilStepSound)
            {
                try
                {
                    // Mathf.Lerp(.1f, 1, 1) evaluates to 1, so steps play at full volume.
                    _stepSoundController.Audio.volume = Mathf.Lerp(.1f, 1, 1);
                    _stepSoundController.Play();
                }
                catch (Exception e)
                {
                    Debug.LogFormat("Something wrong with the footstep sound? {0}", e);
                }    

                _accumulatedMovement = 0f;
            }

            _lastPosition = _rockClimber.Position;
        }

        /// <summary>
        /// true parents the foot targets to this climber so they travel with it. false detaches
        /// them to the scene root so they stay where they are in world space.
        /// </summary>
        public void AttachLegs(bool state)
        {
            if(state)
            {
                _IKController.RightFoot.Transform.SetParent(transform);
                _IKController.LeftFoot.Transform.SetParent(transform);
            }
            else
            {
                _IKController.RightFoot.Transform.SetParent(null);
                _IKController.LeftFoot.Transform.SetParent(null);
            }
        }
        
        public void SetFootIKTracking(bool state)
        {
            _IKController.LeftFoot.Enabled = state;
            _IKController.RightFoot.Enabled = state;
        }

        /// <summary>
        /// Detaches the avatar and lerps it over 0.3 s from its start to this object's position,
        /// which is re-read each frame so a moving climber is followed. The reparent and zeroed
        /// local position at the end snap it exactly into place.
        /// </summary>
        public IEnumerator HopRoutine()
        {
            var hopTime = 0.3f;
            _avatarManager.transform.SetParent(null);

            var startTime = Time.time;
            var startPos = _avatarManager.transform.position;
            while(Time.time - startTime < hopTime)
            {
                var percentage = (Time.time - startTime) / hopTime;
                
                _avatarManager.transform.position = Vector3.Lerp(startPos, transform.position, percentage);
                yield return new WaitForEndOfFrame();
            }

            _avatarManager.transform.SetParent(transform);
            _avatarManager.transform.localPosition = Vector3.zero;
        }
        
        public void StartWobbling(float direction)
        {
            // Repeated calls while wobbling are ignored, so the start time, camera change and
            // sound happen once per wobble.
            if (_isWobbling) return;
            
            // The direction is negated for the notifier, and the 0 is the starting strength that
            // UpdateWobbleState later raises.
            _directionalNotifier.Notify(_rockClimber.CurrentLedge, -direction, 0f);

            _climbAnimator.SetBool("Wobble", true);
            _isWobbling = true;
            _wobbleStartTime = Time.time;
            
            CinemachineController.ChangeCamera("FallCam");
            
            _avatarController.WobblingSound.Play();
        }

        public void StopWobbling()
        {
            if (!_isWobbling) return;

            _climbAnimator.SetBool("Wobble", false);
            _isWobbling = false;

            _directionalNotifier.Close();
            
            CinemachineController.ResetCamera(false);
            
            _avatarController.WobblingSound.Stop();
        }

        public bool UpdateWobbleState(float direction)
        {
            // Strength is the fraction of _wobbleBeforeFall (1.6 s) that has passed since
            // StartWobbling, so 0.8 s gives 0.5. This relies on StartWobbling having set
            // _wobbleStartTime.
            var percentage = Mathf.Clamp((Time.time - _wobbleStartTime) / _wobbleBeforeFall, 0f, 1f);
            _climbAnimator.SetFloat("WobbleStrength", percentage);
            _directionalNotifier.Notify(_rockClimber.CurrentLedge, -direction, percentage);
            
            // Returns true once the full 1.6 s has passed.
            if(percentage >= 1f) return true;
            
            return false;
        }

        public void FallDown(float time = 3f)
        {
            StartCoroutine(FallAnimation(time));
        }
        
        IEnumerator FallAnimation(float fallTime = 3f)
        {
            // IsFalling stays true through the whole fallTime wait, and the ragdoll and camera are
            // restored only after it.
            IsFalling = true;
            
            var ragdollController = _avatarManager.GetComponentInChildren<RagdollController>();
            CinemachineController.ChangeCamera("FallCam");
            ragdollController.ActivateRagdoll();
            ragdollController.AddForce(Vector3.zero, Vector3.back, transform.position + Vector3.up, 1f, ForceMode.Impulse);
            
            _avatarController.FallingSound.Play();

            var alphaController = GetComponentInChildren<MeshAlphaControl>();
            alphaController.AsyncFade(0f, 1.35f);
            
            yield return new WaitForSeconds(fallTime);
            
            ragdollController.DeActivateRagdoll();
            CinemachineController.ResetCamera(false);
            
            IsFalling = false;

            alphaController.AsyncFade(1f, 5f);
        }
        
        public void BeginClimbing()
        {
            _climbAnimator.SetBool("Climbing", true);
            // Clearing the Climb trigger when entering or leaving the climbing state drops any
            // ClimbMore request set earlier, so it cannot fire a stray climb step.
            _climbAnimator.ResetTrigger("Climb");
        }
        
        public void ClimbMore()
        {
            _climbAnimator.SetTrigger("Climb");
        }
        
        public void EndClimbing()
        {
            _climbAnimator.SetBool("Climbing", false);
            _climbAnimator.ResetTrigger("Climb");
        }

        private Vector3 _lastPosition = Vector3.zero;
        private readonly float _wobbleBeforeFall = 1.6f;
        /// <summary>
        /// The coroutine runs on this component, so the climb-up stops if its GameObject is
        /// deactivated.
        /// </summary>
        public void ClimbUp(Ledge targetLedge, Action OnCompleted = null) => StartCoroutine(ClimbUpRoutine(targetLedge, OnCompleted));
        private IEnumerator ClimbUpRoutine(Ledge targetLedge, Action OnCompleted = null)
        {
            // Input, reach detection and IK are suspended for the scripted climb and restored in
            // reverse afterwards, so the climber cannot act or be posed mid-motion.
            _rockClimber.ReachActionOverride = true;
            _climbAnimator.SetBool("ClimbUp", true);
            _IKController.enabled = false;
            _rockClimber.InputOn = false;
            _rockClimber.DetectReaches(false);
            
            PlaceHandsAtRest();
            
            var lengthOfClip = _climbUpTime;
            var currentTime = Time.time;

            var characterPos = transform.position;
            // x stays where it is, while z moves to the ledge's front face, half its local z scale
            // in front of its center.
            characterPos.z = targetLedge.transform.position.z - targetLedge.transform.localScale.z / 2f;
            var startClimbOffset = 0f;
            // The curve's value is scaled by the height gap. With a ledge 2 units above and a
            // curve value of 0.5 at mid-clip, the climber is 1 unit up halfway through
            // _climbUpTime.
            var distBetween = targetLedge.transform.position.y - characterPos.y;
            
            _climbSoundEffects.Play();
            
            while (Time.time - currentTime < lengthOfClip)
            {
                var percent = Mathf.Clamp((Time.time - currentTime) / lengthOfClip, 0f, 1f);
                var offset = _climbCurve.Evaluate(percent) * distBetween;
                
                transform.position = characterPos + (Vector3.up * (offset + startClimbOffset));
                
                yield return new WaitForEndOfFrame();
            }
            
            _climbAnimator.SetBool("ClimbUp", false);
            // One frame passes after ClimbUp is cleared, before the hands are reset and IK and
            // input come back.
            yield return new WaitForEndOfFrame();
            
            PlaceHandsAtRest();
            
            _IKController.enabled = true;
            _rockClimber.InputOn = true;
            _rockClimber.ReachActionOverride = false;
            
            OnCompleted?.Invoke();
        }
    }
}
