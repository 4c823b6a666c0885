/*
 * Turns 2D pose keypoints of one arm into IK target positions for the avatar's elbow and hand.
 * Only directions are taken from the skeleton: the elbow target lies one avatar upper-arm length
 * from the character shoulder along the shoulder-to-elbow direction, and the hand target lies one
 * avatar forearm length further along a smoothed forearm direction. Skeleton arm lengths are kept
 * only for the debug text.
 */
using System;
using General;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Temple
{
	public class TempleAvatarHand
	{
		private const float MinForearmSmoothTime = 0.1f;
		private const float MaxForearmSmoothTime = 0.5f;

		private const float ConfidenceThreshold = 0.3f;

		private const float SmoothingScalingFactor = 2f;
		private const float SmoothingElbowEdgeThresholdX = 0.7f;
		private const float SmoothingWristEdgeThresholdX = 0.9f;
		private const float WristEdgeThresholdY = 0.9f;
		
		private readonly float _avatarUpperArmLength;
		private readonly float _avatarForearmLength;
		private readonly PoseSkeleton _skeleton;
		private readonly bool _isLeft;
		private readonly BodyPart _wrist;
		private readonly BodyPart _elbow;
		private readonly BodyPart _shoulder;

		private float _upperArmLength;
		private float _forearmLength;
		private bool _isPoorlyTracked;
		private float _smoothingStrength;
		private float _smoothingTime;
		private Vector3 _handPos;
		private Vector3 _handPosVelocity;
		private Vector3 _finalHandPos;

		public TempleAvatarHand(Globals.Side side, float avatarUpperArmLength, float avatarForearmLength)
		{
			// Only Left and Right are accepted, since each picks its own wrist, elbow and shoulder
			// keypoints.
			if(side!=Globals.Side.Left && side!=Globals.Side.Right) throw new ArgumentOutOfRangeException(nameof(side), side, null);
			_avatarForearmLength = avatarForearmLength;
			_avatarUpperArmLength = avatarUpperArmLength;
			_skeleton = Globals.Singleton<InputManager>.Instance.SkeletonFiltered;
			_isLeft = side==Globals.Side.Left;
			_wrist = _isLeft ? BodyPart.WristLeft : BodyPart.WristRight;
			_elbow = _isLeft ? BodyPart.ElbowLeft : BodyPart.ElbowRight;
			_shoulder = _isLeft ? BodyPart.ShoulderLeft : BodyPart.ShoulderRight;
		}
		
		public void UpdatePosition(Transform characterShoulder, Transform elbowLimb, Transform handLimb, Transform root)
		{
			var rootTransform = root.transform;
			Vector3 localEulerAngles = rootTransform.localEulerAngles;
			// The root's rotation is cleared while targets are computed and restored at the end,
			// so the skeleton's directions are applied in unrotated axes.
			rootTransform.eulerAngles = Vector3.zero;

			Vector2 skeletonLimb = _skeleton.GetPosition(_wrist);
			Vector2 skeletonJoint = _skeleton.GetPosition(_elbow);
			Vector2 skeletonShoulder = _skeleton.GetPosition(_shoulder);

			float limbConfidence = _skeleton.GetConfidence(_wrist);
			float jointConfidence = _skeleton.GetConfidence(_elbow);

			Vector3 forearmDirection = skeletonLimb - skeletonJoint;
			Vector3 upperArmDirection = skeletonJoint - skeletonShoulder;

			_upperArmLength = upperArmDirection.magnitude;
			_forearmLength = forearmDirection.magnitude;

			// Define the "true" shoulder position
			Vector3 shoulder = characterShoulder.position + upperArmDirection.normalized * _avatarUpperArmLength;

			_isPoorlyTracked = limbConfidence < ConfidenceThreshold;
			// With wrist confidence below 0.3, the forearm is drawn as a straight continuation of
			// the upper arm, and the elbow's confidence then sets the smoothing.
			Vector3 handDirection = _isPoorlyTracked ? upperArmDirection.normalized : forearmDirection.normalized;
			float forearmConfidence = _isPoorlyTracked ? jointConfidence : limbConfidence;

			// Smooth the hand position (do not smooth if the body part that we are estimating the forearm from has good confidence)
			_smoothingStrength = 1f - forearmConfidence;
			// Smoothing time is 0.5 times (1 - confidence), clamped to 0.1..0.5; for example
			// confidence 0.9 gives 0.05, raised to 0.1, and confidence 0.2 gives 0.4.
			_smoothingTime = MaxForearmSmoothTime * _smoothingStrength;
			_smoothingTime = Mathf.Clamp(_smoothingTime, MinForearmSmoothTime, MaxForearmSmoothTime);
			// The smoothed value is a direction, not a position, and can be shorter than unit
			// length while it moves between directions. If wrist and elbow coincide, the
			// normalized direction is zero and the hand target drifts toward the elbow target.
			_handPos = Vector3.SmoothDamp(_handPos, handDirection, ref _handPosVelocity, _smoothingTime);
			handDirection = _handPos;

			Vector3 handPos = shoulder + handDirection * _avatarForearmLength;
			handPos.z += MinForearmSmoothTime;

			handLimb.position = handPos;
			elbowLimb.position = shoulder;

			rootTransform.localEulerAngles = localEulerAngles;
		}

		public string DebugMessage()
		{
			return
				$"{(_isLeft ? "LEFT" : "RIGHT")}HAND: {(_isPoorlyTracked ? "POOR TRACKING ==" : "OK")}\n" +
				$"UpperArmLen: {_upperArmLength:F2} | L_ForearmLen: {_forearmLength:F2}\n" +
				$"Wrist Pos: {_skeleton.GetPosition(BodyPart.WristLeft):F2} Conf: {_skeleton.GetConfidence(BodyPart.WristLeft):F2}\n" +
				$"ElbowPos: {_skeleton.GetPosition(BodyPart.ElbowLeft):F2} Conf: {_skeleton.GetConfidence(BodyPart.ElbowLeft):F2}\n" +
				$"SmoothStrength: {_smoothingStrength:F2} SmoothTime: {_smoothingTime:F2}";
		}
	}
}
