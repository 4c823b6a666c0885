/*
 * Drives the rafting avatar's arm IK targets from the tracked pose. Awake subscribes Initialize to
 * the avatar manager's spawn event. Initialize gathers the IK controller, rig and rest points from
 * children and builds an AvatarInput sized to the rig's arm. Each LateUpdate, once a pose is
 * active, every side the player's settings include is aimed along the pose through AvatarInput,
 * and any other side is parked at its rest points. LateUpdate does nothing until Initialize has
 * set _animatorIK, so the spawn event must fire before the arms move.
 */
using System;
using General;
using General.Avatars;
using General.Globals;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// MonoBehaviour class for managing the avatar during Rafting (fancy puppet soldier)
    /// </summary>
    public class Avatar : ValvotixMonoBehaviour
    {
        [SerializeField] private PlayerAvatarManager _avatarManager;
        
        private AvatarInput avatarInput;
        
        private AnimatorIKController _animatorIK;
        private CharacterRig _character;
        private AvatarRestPoints _avatarRestPoints;

        protected override void Awake()
        {
            base.Awake();
            // Setup is deferred to the spawn event, and every lookup in Initialize searches this
            // object's children as they are at that moment.
            _avatarManager.OnAvatarSpawned += Initialize;
        }

        private void Initialize()
        {
            _animatorIK = GetComponentInChildren<AnimatorIKController>();
            
            // All four IK targets are switched on because every frame writes a position to each of
            // them, either from the pose or from a rest point.
            _animatorIK.LeftHand.Enabled = true;
            _animatorIK.LeftElbow.Enabled = true;
            _animatorIK.RightHand.Enabled = true;
            _animatorIK.RightElbow.Enabled = true;

            _character = GetComponentInChildren<CharacterRig>();
            _avatarRestPoints = GetComponentInChildren<AvatarRestPoints>();
            if (_avatarRestPoints == null)
            {
                Debug.LogError("AvatarRestPoints not found in rafting avatar");
            }
            // Runs last, after _character is set, because the arm lengths are measured on the rig.
            InitializeInput();
        }

        private void LateUpdate()
        {
            if (!Singleton<InputValvotix.InputManager>.Instance.Sensor.HasActivePose)
            {
                return;
            }

            // This also serves as a check that Initialize has run, since _animatorIK stays null
            // until the spawn event fires.
            if (_animatorIK == null)
            {
                return;
            }
            AlignCharacterArmsWithSkeleton();
        }

        private void OnGUI()
        {
            // Skipped if OnGUI runs before Initialize has created the input object.
            avatarInput?.OnGUI_Debug();
        }

        /// <summary>
        /// Measures the upper arm (shoulder to elbow) and forearm (elbow to hand) as world
        /// distances on the character's right arm, and both sides use these lengths. For example, a
        /// shoulder at (0, 1.5, 0) and an elbow at (0.3, 1.1, 0) give an upper arm length of 0.5.
        /// </summary>
        private void InitializeInput()
        {
            // Get Arm Length of avatar character
            Vector3 leftElbow = _character.CharacterRightElbow.position;
            Vector3 leftShoulder = _character.CharacterRightShoulder.position;
            Vector3 leftHand = _character.CharacterRightHand.position;

            Vector3 avatarLeftUpperArm = leftElbow - leftShoulder;
            Vector3 avatarLeftForearm = leftHand - leftElbow;

            float avatarUpperArmLength = avatarLeftUpperArm.magnitude;
            float avatarForearmLength = avatarLeftForearm.magnitude;

            // This is found anywhere in the scene rather than among children, and AvatarInput only
            // uses it for a side whose range of motion is Limited.
            AvatarLowRomAdjustment lowRomAdjustment = FindAnyObjectByType<AvatarLowRomAdjustment>();
            
            avatarInput = 
                new AvatarInput(avatarUpperArmLength, avatarForearmLength, lowRomAdjustment);
        }

        private void AlignCharacterArmsWithSkeleton()
        {
            // Each side is decided on its own, so a setting that includes both sides tracks both
            // arms and one that includes neither parks both.
            Side playingSide = GlobalBehaviours.Global.UserSettings.PlayingSide;

            // Left hand animation
            if (playingSide.IncludesLeft())
            {
                AlignHandWithPose(Side.Left);
            }
            else
            {
                // Position the lefthand position at left resting point
                PlaceHandOnSide(Side.Left);
            }
            
            // Right hand animation
            if (playingSide.IncludesRight())
            {
                AlignHandWithPose(Side.Right);
            }
            else
            {
                // Position the right hand position at right resting point
                PlaceHandOnSide(Side.Right);
            }
        }

        /// <summary>
        /// Picks the side's rig shoulder and two IK targets and passes them to AvatarInput, which
        /// writes the target positions. This object's transform is the root whose rotation
        /// AvatarInput zeroes for the duration of the call.
        /// </summary>
        private void AlignHandWithPose(Side side)
        {
            Transform characterShoulder;
            Transform handPos;
            Transform elbowPos;
            
            // Get all the necessary transforms according to which side the hand is on
            switch (side)
            {
                case Side.Left:
                    characterShoulder = _character.CharacterLeftShoulder;
                    handPos = _animatorIK.LeftHand.Transform;
                    elbowPos = _animatorIK.LeftElbow.Transform;
                    break;
                case Side.Right:
                    characterShoulder = _character.CharacterRightShoulder;
                    handPos = _animatorIK.RightHand.Transform;
                    elbowPos = _animatorIK.RightElbow.Transform;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }
            
            // Update
            avatarInput.UpdatePosition(side, characterShoulder, elbowPos, handPos, transform);
        }

        /// <summary>
        /// Snaps the side's hand and elbow targets straight to the rest positions every frame with
        /// no smoothing, so an arm that is switched off moves there at once.
        /// </summary>
        private void PlaceHandOnSide(Side side)
        {
            Transform handPos = side == Side.Left ? 
                _animatorIK.LeftHand.Transform : 
                _animatorIK.RightHand.Transform;

            Transform restPoint = side == Side.Left ? 
                _avatarRestPoints.LeftHandRestPoint : 
                _avatarRestPoints.RightHandRestPoint;

            handPos.position = restPoint.position;

            Transform elbowPos = side == Side.Left ? 
                _animatorIK.LeftElbow.Transform : 
                _animatorIK.RightElbow.Transform;

            Transform elbowRestPoint = side == Side.Left ? 
                _avatarRestPoints.LeftElbowRestPoint : 
                _avatarRestPoints.RightElbowRestPoint;

            elbowPos.position = elbowRestPoint.position;
        }
    }
}
