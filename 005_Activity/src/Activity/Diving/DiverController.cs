/*
 * Turns the filtered body skeleton into sea-scooter steering every frame. Awake creates the
 * hand-raise interpreter and records a neutral baseline of shoulder width, hip width and shoulder
 * height through ResetCalibration. Update reads the same skeleton and works out a lateral lean
 * angle and two forward-lean measures that are compared against that baseline. The selected
 * control state then decides how those values set scooter rotation, speed and buoyancy. Raising an
 * arm out switches the research camera on and stops forward speed, and bringing both wrists close
 * together takes a single picture. Keyboard debug mode bypasses all of this.
 */
using General;
using General.Attributes;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UI.SkeletonDisplay;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.Diving
{
    public class DiverController : ValvotixMonoBehaviour
    {
        /// <summary>
        /// MANUAL_MOVE moves forward only while a wrist is raised along the torso axis, AUTO_MOVE
        /// always pushes forward with a speed cap, and TWO_D always pushes forward with the scooter
        /// clamped to terrain.
        /// </summary>
        enum DiveControlState
        {
            MANUAL_MOVE,
            AUTO_MOVE,
            TWO_D
        }

        /// <summary>
        /// Scales the shoulder-width change from calibration into forward lean in MANUAL_MOVE, so a
        /// width gain of 0.1 becomes 0.18.
        /// </summary>
        [SerializeField] private float _leanForwardMultiplier = 1.8f;
        /// <summary>
        /// Applied only when hip confidence is low and the shoulder line angle replaces the torso
        /// angle.
        /// </summary>
        [SerializeField] private float _shoulderLeanMultiplier = 1.8f;
        /// <summary>
        /// A drop of the higher shoulder below its calibrated height by this amount gives a full
        /// forward lean of 1 in AUTO_MOVE.
        /// </summary>
        [SerializeField] private float _leanForwardShoulderHeightMax = 1.0f;
        /// <summary>
        /// Lateral lean in degrees is normalised by (this − _lateralLeanMin), which is 29 with the
        /// defaults.
        /// </summary>
        [SerializeField] private float _lateralLeanMax = 30;
        /// <summary>
        /// Radius of the overlap sphere around the diver that decides whether AUTO_MOVE uses the
        /// slow speed cap.
        /// </summary>
        [SerializeField] private float _slowDownRange = 3;
        /// <summary>
        /// Dead zone in degrees: smaller lateral angles count as no lean.
        /// </summary>
        private readonly float _lateralLeanMin = 1;
        /// <summary>
        /// The starting values are overwritten by ResetCalibration, which Awake calls.
        /// </summary>
        private float shoulderWidthCenter = .4f;
        private float hipWidthCenter = .2f;
        private float shoulderToHipWidthCenter = .3f;
        /// <summary>
        /// Forward lean at or below this keeps buoyancy on, and anything above it turns buoyancy
        /// off, in both MANUAL_MOVE and AUTO_MOVE.
        /// </summary>
        private readonly float forwardLeanCenterThreshold = .5f;

        [FindInScene] private SeaScooterController _scooter;
        [FindInScene] private ResearchCam _researchCam;

        [SerializeField] bool _keyboardDebug = false;
        [SerializeField] DiveControlState _controlState;

        [SerializeField] LayerMask _slowDownMask;
        [SerializeField] private Text _forwardLeanText;

        [SerializeField] private bool _showCameraHints = false;
        [SerializeField] private GameObject _liftArmsHint;
        [SerializeField] private GameObject _clapHandsHint;
        /// <summary>
        /// Write-only. Turning hints off hides both hint objects at once, while turning them on
        /// leaves Update to choose which hint is shown.
        /// </summary>
        public bool ShowCameraHints { set {
                _showCameraHints = value;
                if (value == false)
                {
                    _liftArmsHint.SetActive(false);
                    _clapHandsHint.SetActive(false);
                }
            }
        }

        /// <summary>
        /// While its position helper is visible, Update leaves the scooter untouched.
        /// </summary>
        [FindInScene] private SkeletonOverlayPosHelperOwner _skeletalOverlayPosHelperOwner;

        /// <summary>
        /// Interpret is called on it each frame before its LeftHandRaisedOut and RightHandRaisedOut
        /// flags are read.
        /// </summary>
        private DeprecatedSkeletonHandRaiseInput _handRaiseInput;

        protected override void Awake()
        {
            base.Awake();
            _handRaiseInput = new DeprecatedSkeletonHandRaiseInput();
            ResetCalibration();
        }

        /// <summary>
        /// Takes the current pose as neutral, so it must run while the player holds the resting
        /// posture. For example, shoulders at (0.6, 1.0) and (0.2, 1.0) give a width of 0.4 and a
        /// baseline height of 1.0.
        /// </summary>
        public void ResetCalibration()
        {
            Vector2 shoulderVector = Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.ShoulderLeft)
                - Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.ShoulderRight);
            float shoulderDist = shoulderVector.magnitude;

            Vector2 hipVector = Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.HipLeft)
                - Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.HipRight);
            float hipDist = hipVector.magnitude;
            shoulderWidthCenter = shoulderDist;
            hipWidthCenter = hipDist;
            shoulderToHipWidthCenter = shoulderWidthCenter - hipWidthCenter;
            Vector2 shoulderCenter = Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.ShoulderLeft)
                + Globals
                .Singleton<InputManager>.Instance
                .SkeletonFiltered
                .GetPosition(BodyPart.ShoulderRight);
            // Midpoint of the two shoulders, whose y becomes the baseline for leanForwardMixed.
            shoulderCenter /= 2;
            originalShoulderYPos = shoulderCenter.y;
        }

        float previousAngleDiff = 0;
        float originalShoulderYPos = 0;
        private bool _handClapped;

        private void Update()
        {
            // Debug path: arrow axes steer, Left Shift moves, and the skeleton is ignored.
            if (_keyboardDebug)
            {
                float lateralLean = Input.GetAxis("Horizontal");
                float forwardLeanInput = Input.GetAxis("Vertical");
                _scooter.Rotate(lateralLean, forwardLeanInput);
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    _scooter.MoveForward(1);
                }

                return;
            }

            // No Rotate or MoveForward calls happen while the positioning helper is shown or the
            // sensor is disconnected.
            if (_skeletalOverlayPosHelperOwner.IsPositionHelperVisible())
            {
                return;
            }

            if (!Globals.Singleton<InputManager>.Instance.Sensor.IsConnected)
            {
                return;
            }

            Vector2 hipCenter = Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipLeft) +
                                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipRight);
            hipCenter /= 2;
            Vector2 shoulderLeft =
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderLeft);
            Vector2 shoulderRight =
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderRight);
            Vector2 shoulderCenter = (shoulderLeft + shoulderRight) / 2;
            Vector2 shoulderVector = Globals.Singleton<InputManager>.Instance.SkeletonFiltered
                .GetPosition(BodyPart.ShoulderLeft) - Globals.Singleton<InputManager>.Instance.SkeletonFiltered
                .GetPosition(BodyPart.ShoulderRight);
            float shoulderDist = shoulderVector.magnitude;
            Vector2 hipVector = Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipLeft) -
                                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipRight);
            float hipDist = hipVector.magnitude;
            // Torso axis from hip center to shoulder center. It gives the lateral angle and serves
            // as the reference direction for the manual arm-raise test.
            Vector2 center2Shoulder = shoulderCenter - hipCenter;

            float hipConfidence = (Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetConfidence(BodyPart.HipLeft) +
                                   Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetConfidence(BodyPart.HipRight)) /
                                  2;

            // SignedAngle is positive counterclockwise, so a torso tilted toward −x, as in (−1,
            // 1), reads +45°.
            float centerLateralLean = Vector2.SignedAngle(Vector2.up, center2Shoulder.normalized);
            float leanLeftRightT = 0;
            // With hip confidence below 0.8 the hip center is not used. The tilt of the
            // right-to-left shoulder line is scaled instead, so a 5° tilt becomes 9°.
            if (hipConfidence < .8f)
            {
                centerLateralLean = Vector2.SignedAngle(Vector2.right, shoulderRight - shoulderLeft) *
                                    _shoulderLeanMultiplier;
            }

            // Removes the dead zone while keeping the sign. For example, 16° becomes 15°, and 15 /
            // 29 ≈ 0.52 becomes leanLeftRightT.
            if (Mathf.Abs(centerLateralLean) < _lateralLeanMin)
            {
                centerLateralLean = 0;
            }
            else
            {
                centerLateralLean = (Mathf.Abs(centerLateralLean) - _lateralLeanMin) * Mathf.Sign(centerLateralLean);
                leanLeftRightT = centerLateralLean / (_lateralLeanMax - _lateralLeanMin);
            }

            previousAngleDiff = centerLateralLean;
            //forward lean vertical
            float forwardLean = 0;
            // Positive when the shoulders appear wider than at calibration, for example (0.5 −
            // 0.4) × 1.8 = 0.18.
            float leanForwardShoulders = shoulderDist - shoulderWidthCenter;

            leanForwardShoulders *= _leanForwardMultiplier;

            // How far the higher shoulder sits below its calibrated height, as a 0–1 fraction.
            // With a baseline of 1.0, a top of 0.7 and a max of 1.0 this gives 0.3; shoulders
            // above the baseline give 0.
            float shoulderTop = Mathf.Max(shoulderLeft.y, shoulderRight.y);
            float leanForwardMixed = Mathf.Clamp(-(shoulderTop - originalShoulderYPos) / _leanForwardShoulderHeightMax,
                0, 1);
            // Must run before the hand-raise flags are checked further down.
            _handRaiseInput.Interpret(Globals.Singleton<InputManager>.Instance.SkeletonFiltered);
            _forwardLeanText.text = leanForwardMixed.ToString();

            // True when any collider on _slowDownMask is within _slowDownRange of the diver.
            bool slowDown = Physics.OverlapSphere(transform.position, _slowDownRange, _slowDownMask).Length > 0;
            // Stays 0 in MANUAL_MOVE, which calls MoveForward(1) directly instead, and is forced
            // back to 0 whenever the camera branch below runs.
            float forwardSpeed = 0;
            switch (_controlState)
            {
                case DiveControlState.MANUAL_MOVE:
                    Vector2 leftHandPoint = Globals.Singleton<InputManager>.Instance.SkeletonFiltered
                        .GetPosition(BodyPart.WristLeft);
                    Vector2 rightHandPoint = Globals.Singleton<InputManager>.Instance.SkeletonFiltered
                        .GetPosition(BodyPart.WristRight);
                    // Unnormalised dot product of the torso axis with the wrist's offset from the
                    // hip center. For example, an axis of (0, 0.5) and a wrist 1.6 above the hips
                    // give 0.8, which passes the 0.7 threshold.
                    var handPointLeftDot = Vector2.Dot(center2Shoulder, leftHandPoint - hipCenter);
                    var handPointRightDot = Vector2.Dot(center2Shoulder, rightHandPoint - hipCenter);
                    float armRaiseThreshold = .7f;
                    if (handPointLeftDot > armRaiseThreshold || handPointRightDot > armRaiseThreshold)
                    {
                        _scooter.MoveForward(1);
                    }

                    forwardLean = leanForwardShoulders;
                    if (leanForwardShoulders <= forwardLeanCenterThreshold)
                    {
                        _scooter.EnableBuoyancy = true;
                    }
                    else
                    {
                        _scooter.EnableBuoyancy = false;
                    }

                    break;
                case DiveControlState.AUTO_MOVE:
                    forwardSpeed = 1;
                    // Near masked colliders a different IncreaseMaxSpeed argument pair is used.
                    if (slowDown)
                        _scooter.IncreaseMaxSpeed(2, 0);
                    else
                        _scooter.IncreaseMaxSpeed(4, 1);
                    forwardLean = Mathf.Clamp(leanForwardMixed, 0, 1);
                    // While the scooter reports IsClamped, pitch input is dropped even if the
                    // player is leaning.
                    if (_scooter.IsClamped)
                    {
                        forwardLean = 0;
                    }

                    if (leanForwardMixed <= forwardLeanCenterThreshold)
                    {
                        _scooter.EnableBuoyancy = true;
                    }
                    else
                    {
                        _scooter.EnableBuoyancy = false;
                    }

                    break;
                case DiveControlState.TWO_D:
                    forwardSpeed = 1;
                    // TWO_D sets no forward lean, so only lateral lean and the constant speed
                    // apply.
                    _scooter.ClampToTerrain = true;
                    break;
            }

            // Entered only while at least one arm is raised out and no picture has been taken
            // since both arms were last lowered. After a clap, _handClapped routes frames to the
            // else branch, which turns the camera off until both arms drop.
            if ((_handRaiseInput.LeftHandRaisedOut || _handRaiseInput.RightHandRaisedOut) && !_handClapped)
            {
                if (_handRaiseInput.LeftHandRaisedOut && _handRaiseInput.RightHandRaisedOut)
                {
                    // Horizontal wrist gap is compared with the current shoulder width. A gap
                    // below one shoulder width counts as a clap and takes exactly one picture.
                    var handDistance = Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.WristLeft).x -
                                       Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.WristRight).x;
                    float clapDistThresh = shoulderDist * 1;
                    if (Mathf.Abs(handDistance) < clapDistThresh)
                    {
                        if (!_handClapped)
                        {
                            _handClapped = true;
                            _researchCam.TakePicture();

                        }
                    }

                    // Wrists spread wider than 1.5 shoulder widths bring up the clap hint in place
                    // of the lift-arms hint.
                    if (Mathf.Abs(handDistance) > shoulderDist * 1.5f)
                    {
                        _handClapped = false;
                        if (_showCameraHints)
                        {
                            _liftArmsHint.SetActive(false);
                            _clapHandsHint.SetActive(true);
                        }
                    }
                }

                // Camera mode stops forward speed even in AUTO_MOVE and TWO_D.
                forwardSpeed = 0;
                _researchCam.SetCamState(true);
            }
            else
            {
                if (_showCameraHints)
                {
                    _liftArmsHint.SetActive(true);
                    _clapHandsHint.SetActive(false);
                }

                if (!_handRaiseInput.LeftHandRaisedOut &&
                    !_handRaiseInput.RightHandRaisedOut)
                {
                    // Re-arms picture taking only once both arms are down.
                    _handClapped = false;
                }

                _researchCam.SetCamState(false);
            }

            // Lateral lean is negated before rotating, so a positive (counterclockwise) torso
            // angle turns the scooter the opposite way in Rotate's terms.
            _scooter.Rotate(-leanLeftRightT, forwardLean);
            _scooter.MoveForward(forwardSpeed);
        }

        /// <summary>
        /// Returns the cosine of the elbow bend: 1 for a straight arm, 0 for a right angle, and −1
        /// for a fully folded arm.
        /// </summary>
        private float GetArmsStraightAmount(Vector2 shoulder, Vector2 elbow, Vector2 hand)
        {
            Vector2 shoulderToElbowVector = elbow - shoulder;
            Vector2 elbowToHandVector = hand - elbow;

            return Vector3.Dot(shoulderToElbowVector.normalized, elbowToHandVector.normalized);
        }
    }
}
