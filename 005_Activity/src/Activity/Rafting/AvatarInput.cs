/*
 * Turns the filtered 2D pose of one arm into world positions for the avatar's elbow and hand IK
 * targets. Directions come from the pose joints and lengths come from the rig, so the avatar keeps
 * its own arm proportions while following the player's angles. IsPoorlyTrackedCloseToEdge scores
 * how close the elbow and wrist are to the frame edges. That score sets the smoothing time, and an
 * edge elbow paired with a low-confidence wrist makes the forearm follow the upper arm. Per-side
 * smoothing state carries over between calls on the same instance.
 */
using General;
using General.Debugging;
using General.Globals;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// The PlayerInput is responsible for updating the right-left hand local positions,
    /// given the the pose skeleton and the character rig in the scene
    /// </summary>
    public class AvatarInput
    {
        /// <summary>
        /// Pose x is compared against plus or minus these values, with 1 in magnitude taken as the
        /// frame edge. ElbowEdgeThresholdX and ConfidenceThreshold decide poor tracking. The
        /// Smoothing values and WristEdgeThresholdY shape a ramp that rises from 0 at the threshold
        /// to 1 halfway to the edge, because the scaling factor is 2.
        /// </summary>
        private const float ElbowEdgeThresholdX = .7f;
        private const float ConfidenceThreshold = .3f;
        private const float SmoothingScalingFactor = 2f;
        private const float SmoothingElbowEdgeThresholdX = .7f;
        private const float SmoothingWristEdgeThresholdX = .9f;
        private const float WristEdgeThresholdY = .9f;

        /// <summary>
        /// Rig arm lengths are fixed for the life of the instance and set how far the elbow and
        /// hand targets sit from the shoulder.
        /// </summary>
        private readonly float _avatarUpperArmLength;
        private readonly float _avatarForearmLength;
        /// <summary>
        /// These hold the latest pose limb lengths per side, written by UpdatePosition and read
        /// only by OnGUI_Debug.
        /// </summary>
        private float _leftUpperArmLength;
        private float _leftForearmLength;
        private float _rightUpperArmLength;
        private float _rightForearmLength;
        private bool _isPoorlyTrackedLeft;
        private bool _isPoorlyTrackedRight;
        private float _smoothingStrengthLeft;
        private float _smoothingStrengthRight;
        
        // Clamping velocity
        private Vector3 _handPosLeft;
        /// <summary>
        /// _handPosLeft and _handPosRight hold the smoothed forearm direction rather than a
        /// position. Both start at zero, so on the first frames the hand target begins at the elbow
        /// (plus the z offset) and grows outward.
        /// </summary>
        private Vector3 _handPosRight;

        /// <summary>
        /// Each side keeps its own SmoothDamp velocity, so the two arms smooth independently.
        /// </summary>
        private Vector3 _handPosLeftVelocity;
        private Vector3 _handPosRightVelocity;

        private AvatarLowRomAdjustment _lowRomAdjustment;

        public AvatarInput(float avatarUpperArmLength, float avatarForearmLength,
            AvatarLowRomAdjustment lowRomAdjustment)
        {
            _avatarForearmLength = avatarForearmLength;
            _avatarUpperArmLength = avatarUpperArmLength;
            _lowRomAdjustment = lowRomAdjustment;
        }

        public void OnGUI_Debug()
        {
            if (!Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.DebugHelper.DebugVisible) return;

            PoseSkeleton skeleton = Singleton<InputValvotix.InputManager>.Instance.SkeletonFiltered;
            
            DebugToScreen.OnGUIWatchLog($"{System.Environment.NewLine}" +
                                        $"{(_isPoorlyTrackedLeft ? "== LEFT: POOR TRACKING ==" : "LEFT OK")}{System.Environment.NewLine}" +
                                        $"{(_isPoorlyTrackedRight ? "== Right: POOR TRACKING ==" : "RIGHT OK")}{System.Environment.NewLine}" +
                                        $"L_UpperArmLen: {_leftUpperArmLength:F2} | L_ForearmLen: {_leftForearmLength:F2} | R_UpperArmLen: {_rightUpperArmLength:F2} | R_ForearmLen: {_rightForearmLength:F2}{System.Environment.NewLine}" +
                                        $"L_WristPos: {skeleton.GetPosition(BodyPart.WristLeft):F2} | L_ElbowPos: {skeleton.GetPosition(BodyPart.ElbowLeft):F2} + L_WristConf: {skeleton.GetConfidence(BodyPart.WristLeft):F2}{System.Environment.NewLine}" +
                                        $"R_WristPos: {skeleton.GetPosition(BodyPart.WristRight):F2} | R_ElbowPos: {skeleton.GetPosition(BodyPart.ElbowRight):F2} + R_WristConf: {skeleton.GetConfidence(BodyPart.WristRight):F2}{System.Environment.NewLine}" +
                                        $"L_SMOOTHING: {_smoothingStrengthLeft:F2} | R_SMOOTHING: {_smoothingStrengthRight:F2}");
        }

        /// <summary>
        /// Elbow is the shoulder plus the pose upper-arm direction times the rig upper-arm length.
        /// Hand is the elbow plus the smoothed forearm direction times the rig forearm length,
        /// moved 0.5 in z and then optionally reshaped for limited range of motion.
        /// </summary>
        public void UpdatePosition(Side side, Transform characterShoulder, Transform elbowLimb, Transform handLimb, Transform root)
        {
            // Set rotation to 0 to easier calculate the arm directions
            Vector3 previousRotation = root.localEulerAngles;
            // The shoulder is read and both targets are written while the world rotation is zero,
            // and the saved local rotation is restored on the method's last line.
            root.eulerAngles = Vector3.zero;

            BodyPart wristJoint, elbowJoint, shoulderJoint;
            switch (side)
            {
                case Side.Left:
                    wristJoint = BodyPart.WristLeft;
                    elbowJoint = BodyPart.ElbowLeft;
                    shoulderJoint = BodyPart.ShoulderLeft;
                    break;
                case Side.Right:
                    wristJoint = BodyPart.WristRight;
                    elbowJoint = BodyPart.ElbowRight;
                    shoulderJoint = BodyPart.ShoulderRight;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(side), side, null);
            }

            // Get all the data we need from pose
            PoseSkeleton skeleton = Singleton<InputValvotix.InputManager>.Instance.SkeletonFiltered;
            // The pose is 2D, so the directions built from these joints have z = 0 and the arm is
            // aimed only in the x/y plane.
            Vector2 wristPos = skeleton.GetPosition(wristJoint);
            Vector2 elbowPos = skeleton.GetPosition(elbowJoint);
            Vector2 shoulderPos = skeleton.GetPosition(shoulderJoint);
            float wristConfidence = skeleton.GetConfidence(wristJoint);
            
            // Calculate the direction that the limbs need to face by 
            // taking the difference between the vectors of adjacent joints
            Vector3 forearmDir = wristPos - elbowPos; // The direction is from elbow -> wrist
            Vector3 upperArmDir = elbowPos - shoulderPos; // and from shoulder -> elbow.

            // Set limb lengths
            if(side == Side.Left)
            {
                _leftUpperArmLength = upperArmDir.magnitude;
                _leftForearmLength = forearmDir.magnitude;
            }
            else
            {
                _rightUpperArmLength = upperArmDir.magnitude;
                _rightForearmLength = forearmDir.magnitude;
            }

            // Based on player height and the length of the their upper arms, calculate the elbow world position
            Vector3 avatarElbowPos = characterShoulder.position + upperArmDir.normalized * _avatarUpperArmLength;

            // The out smoothing strength is computed on every call, whether or not the arm counts
            // as poorly tracked.
            bool isPoorlyTracked = IsPoorlyTrackedCloseToEdge(side, elbowPos, wristPos, wristConfidence, out float smoothingStrengthForearm);

            // Only the direction is chosen here. Both options have unit length unless the two
            // joints coincide, in which case normalized gives zero.
            Vector3 avatarWristPos = isPoorlyTracked ? upperArmDir.normalized : forearmDir.normalized;

            // Smoothen the wrist position when it is poorly tracked by the MoveNet Camera
            float arbitraryMoveNetSmoothTime = .2f * smoothingStrengthForearm;
            // Smooth time scales with the edge score: 0 gives the 0.01 s floor, 0.5 gives 0.1 s,
            // and 1 gives 0.2 s.
            arbitraryMoveNetSmoothTime = Mathf.Clamp(arbitraryMoveNetSmoothTime, .01f, .2f);
            
            // Smoothening
            if (side == Side.Left)
            {
                // Smoothing acts on the direction, so while it catches up its length can drop
                // below 1 and pull the hand toward the elbow.
                _handPosLeft = Vector3.SmoothDamp(_handPosLeft, avatarWristPos, ref _handPosLeftVelocity, arbitraryMoveNetSmoothTime);
                avatarWristPos = _handPosLeft;
            }
            else
            {
                _handPosRight = Vector3.SmoothDamp(_handPosRight, avatarWristPos, ref _handPosRightVelocity, arbitraryMoveNetSmoothTime);
                avatarWristPos = _handPosRight;
            }
            
            // Debug
            if (side == Side.Left)
            {
                // These values are kept only for OnGUI_Debug.
                _isPoorlyTrackedLeft = isPoorlyTracked;
                _smoothingStrengthLeft = smoothingStrengthForearm;
            }
            else
            {
                _isPoorlyTrackedRight = isPoorlyTracked;
                _smoothingStrengthRight = smoothingStrengthForearm;
            }
            
            // Based on on the avatar's elbow world position and the angle of their forearm,
            // calculate the hand world position
            Vector3 avatarHandPos = avatarElbowPos + avatarWristPos * _avatarForearmLength;
            avatarHandPos.z += .5f;
            
            // Low Range of motion adjustments
            
            // Check if current side is LEFT and low RoM for the current side
            // OR
            // Check if current side is RIGHT and low RoM for the current side
            if (side == Side.Left && GlobalBehaviours.Global.UserSettings.RangeOfMotion.Left == RangeOfMotion.Limited
                || side == Side.Right && GlobalBehaviours.Global.UserSettings.RangeOfMotion.Right == RangeOfMotion.Limited)
            {
                // The adjustment receives the hand after the z offset and the shoulder from the
                // zero-rotation state. Only the hand target changes, and the elbow stays as
                // computed.
                avatarHandPos = _lowRomAdjustment.GetLowRomAdjustedValue(side, avatarHandPos, characterShoulder.position);
            }
            
            handLimb.position = avatarHandPos;
            elbowLimb.position = avatarElbowPos;
            
            root.localEulerAngles = previousRotation;
        }

        /// <summary>
        /// Returns true only when the elbow is past 0.7 on its own side (negative x for left,
        /// positive for right) and the wrist confidence is below 0.3. Separately, it outputs a
        /// strength in [0, 1]: half the elbow score plus half the wrist score plus half the
        /// vertical score, then clamped.
        /// </summary>
        private bool IsPoorlyTrackedCloseToEdge(Side side, Vector3 elbowPos, Vector3 wristPos, float wristConfidence, out float smoothingStrengthForearm)
        {
            // Check if the elbow is at the edge of the screen
            bool elbowIsAtEdge;
            switch (side)
            {
                case Side.Left:
                    elbowIsAtEdge = elbowPos.x < -ElbowEdgeThresholdX;
                    break;
                case Side.Right:
                    elbowIsAtEdge = elbowPos.x > ElbowEdgeThresholdX;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(side), side, null);
            }

            bool wristIsPoorlyTracked = wristConfidence < ConfidenceThreshold;
            bool isPoorlyTracked = elbowIsAtEdge && wristIsPoorlyTracked;

            // Calculation the smoothing strength
            
            // Elbow
            float smoothElbowDistance;
            float smoothWristDistance;
            
            switch (side)
            {
                case Side.Left:
                    // Left x is negated so both sides measure distance outward. For example, an
                    // elbow at 0.75 scores 2 × 0.05 / 0.3 ≈ 0.33 and one at 0.85 scores 1. Any
                    // value inside 0.7 goes negative and is clamped to 0 below.
                    smoothElbowDistance =
                        SmoothingScalingFactor * (-elbowPos.x - SmoothingElbowEdgeThresholdX) / ConfidenceThreshold;
                    // The wrist ramp is steeper, so x = 0.95 already scores 2 × 0.05 / 0.1 = 1.
                    smoothWristDistance =
                        SmoothingScalingFactor * (-wristPos.x - SmoothingWristEdgeThresholdX) / (1 - SmoothingWristEdgeThresholdX);
                    break;
                case Side.Right:
                    smoothElbowDistance =
                        SmoothingScalingFactor * (elbowPos.x - SmoothingElbowEdgeThresholdX) / ConfidenceThreshold;
                    smoothWristDistance =
                        SmoothingScalingFactor * (wristPos.x - SmoothingWristEdgeThresholdX) / (1 - SmoothingWristEdgeThresholdX);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(side), side, null);
            }

            float smoothVerticalWristDistance;

            // The top and bottom edges both count beyond 0.9 in magnitude. This term is not
            // clamped on its own, only inside the final total.
            if (wristPos.y > WristEdgeThresholdY)
            {
                smoothVerticalWristDistance = SmoothingScalingFactor * (wristPos.y - WristEdgeThresholdY) / (1 - WristEdgeThresholdY);
            }
            else if (wristPos.y < -WristEdgeThresholdY)
            {
                smoothVerticalWristDistance = SmoothingScalingFactor * (-wristPos.y - WristEdgeThresholdY) / (1 - WristEdgeThresholdY);
            }
            else
            {
                smoothVerticalWristDistance = 0;
            }


            // Clamping values between 0 and 1
            smoothElbowDistance = Mathf.Clamp01(smoothElbowDistance);
            smoothWristDistance = Mathf.Clamp01(smoothWristDistance);
            // Example: an elbow score of 0.33, a wrist score of 1 and a wrist y of 0.93 (vertical
            // 0.6) give 0.167 + 0.5 + 0.3 ≈ 0.97, which is a smooth time of about 0.19 s.
            smoothingStrengthForearm = .5f * smoothElbowDistance + .5f * smoothWristDistance;
            
            // Taking additional vertical wrist position to account
            smoothingStrengthForearm += .5f * smoothVerticalWristDistance;
            smoothingStrengthForearm = Mathf.Clamp01(smoothingStrengthForearm);
            
            return isPoorlyTracked;
        }
    }
}
