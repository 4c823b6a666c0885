/*
 * Moves and tilts the player transform from tracked shoulders. The shoulder midpoint's x is
 * smoothed and mapped to local x. The shoulder line's angle is smoothed and mapped to z rotation.
 * Frames without an active pose leave both unchanged.
 */
using General;
using General.Extensions;

using General.Globals;

using InputValvotix;

using InputValvotix.MoveNet;
using InputValvotix.Skeleton;

using UnityEngine;

using General.Utilities;

using static General.Utilities.GameMath;

namespace Activity.Rafting
{
	public class Player : ValvotixMonoBehaviour
	{
		private PoseSkeleton Skeleton { get; set; }

		private const float MinGameX      = -0.5f;
		private const float MaxGameX      =  0.5f;
		private const float MinInputX      = -0.5f;
		private const float MaxInputX      =  0.5f;
		private const float MinInputTrunkAngleX = -15f;
		private const float MaxInputTrunkAngleX =  15f;
		private const float MaxBoatRotation     = 10f;

		/// <summary>
		/// The velocity fields carry SmoothDamp state across frames.
		/// </summary>
		private float _shoulderCenterX;
		private float _shoulderCenterXVelocity;

		private float _lateralAngle;
		private float _lateralAngleVelocity;

		private const float LeanThreshhold = 12f;

		/// <summary>
		/// Uses the smoothed angle, so a brief tilt past 12° may not count.
		/// </summary>
		public bool IsLeaning => Mathf.Abs(_lateralAngle) > LeanThreshhold;

		protected override void Awake()
		{
			base.Awake();

			Skeleton = InputManager.Instance.Skeleton;
		}

		private void Update()
		{
			UpdateInput();
		}

		private void UpdateInput()
		{
			if (!(InputManager.Instance.Sensor.HasActivePose))
				return;

			Vector2 left = Skeleton.GetPosition(BodyPart.ShoulderLeft);
			Vector2 right = Skeleton.GetPosition(BodyPart.ShoulderRight);
			float shoulderAvgX = (left.x + right.x) / 2f;

			const float SmoothTime = 0.1f;
			_shoulderCenterX = Mathf.SmoothDamp(_shoulderCenterX, shoulderAvgX, ref _shoulderCenterXVelocity, SmoothTime);

			float inputScaled = ScaleRangeWithLimiter(_shoulderCenterX, MinInputX, MaxInputX, MinGameX, MaxGameX);
			transform.SetLocalPositionX(inputScaled);

			// Level shoulders give 0. E.g. right.y - left.y = 0.1 with right.x - left.x = 0.4
			// gives about -14°, past the lean threshold once smoothed.
			float lateralAngle = -Mathf.Atan2(right.y - left.y, right.x - left.x) * Mathf.Rad2Deg;

			_lateralAngle = Mathf.SmoothDamp(_lateralAngle, lateralAngle, ref _lateralAngleVelocity, 0.2f);

			// Maps the ±15° input onto output bounds given in reversed order, 10° then -10°, so a
			// positive lean angle tilts the boat negatively.
			float boatRotationScaled = ScaleRangeWithLimiter(_lateralAngle, MinInputTrunkAngleX, MaxInputTrunkAngleX, MaxBoatRotation, -MaxBoatRotation);
			transform.SetLocalEulerAnglesZ(boatRotationScaled);
		}
	}
}
