/*
 * Estimates head yaw, roll and tilt in degrees from 2D face and shoulder keypoints of the shared
 * input skeleton. Each Update with an active pose first refreshes per-side eye-to-ear distances
 * and a rolling window of their averages. Only while the head is held within 10 degrees of yaw and
 * roll does it then sample the nose-to-shoulder-center distance. Yaw and tilt compare current
 * distances with those averages and report 0 until five samples exist, while roll comes straight
 * from the eye positions.
 */
using System.Linq;
using General;
using General.Debugging;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using General.Globals;

namespace Activity.Test
{
	public class HeadInput : ValvotixMonoBehaviour
	{
		private readonly List<float> _eyeDists = new List<float>();

		private readonly List<float> _noseDists = new List<float>();

		private float _leftEyeDist;
		private float _rightEyeDist;

		private const float MinConfidence = 0.2f;
		private const float RequiredStableAngle = 10f; // Angle of the head while measuring nose distance
		private const int DataPointsHeld = 30;

		private const float MaxAngle = 75f;

		private const float Buffer = 1.2f;

		public bool YawReady => _eyeDists.Count >= 5;
		public bool RollReady => Singleton<InputManager>.Instance.Sensor.HasActivePose;
		public bool TiltReady => _noseDists.Count >= 5;

		private const float MaxTiltAngle = 50;

		protected override void Start()
		{
			base.Start();
		}

		private void Update()
		{
			// Eye distances are updated first so the yaw check in UpdateNoseDists sees this
			// frame's values.
			UpdateEyeDists();
			UpdateNoseDists();
		}

		private void UpdateEyeDists()
		{
			if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
			{
				return;
			}

			bool leftOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.EyeLeft) > MinConfidence;
			bool rightEarOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.EarRight) > MinConfidence;
			bool leftEarOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.EarLeft) > MinConfidence;
			bool rightOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.EyeRight) > MinConfidence;

			// Both distances are reset each frame, so a side whose eye or ear is at or below 0.2
			// confidence reads 0, and only frames with both sides valid enter the average.
			_leftEyeDist = 0;
			_rightEyeDist = 0;

			if (leftEarOk & leftOk)
			{
				var eye = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EyeLeft);
				var ear = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EarLeft);
				_leftEyeDist = Vector2.Distance(eye, ear);
			}

			if (rightOk & rightEarOk)
			{
				var eye = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EyeRight);
				var ear = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EarRight);
				_rightEyeDist = Vector2.Distance(eye, ear);
			}

			if (_leftEyeDist > 0 && _rightEyeDist > 0)
			{
				float avEyeDist = (_leftEyeDist + _rightEyeDist) / 2;
				RegisterEyeDist(avEyeDist);
			}
		}

		private void UpdateNoseDists()
		{
			if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
			{
				return;
			}

			if (Mathf.Abs(GetHeadYaw()) > RequiredStableAngle || Mathf.Abs(GetHeadRoll()) > RequiredStableAngle)
			{
				return;
			}

			// Sampling stops once more than five distances are stored, so this buffer holds at
			// most six entries.
			if (_noseDists.Count > 5)
			{
				return;
			}

			bool noseOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.Nose) > MinConfidence;
			bool leftOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.ShoulderLeft) > MinConfidence;
			bool rightOk = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.ShoulderRight) > MinConfidence;
			if (!noseOk || !leftOk || !rightOk)
			{
				return;
			}

			float noseDist = Vector2.Distance(Singleton<InputManager>.Instance.Skeleton.GetShoulderCenterPosition(),
			                                  Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.Nose));

			RegisterNoseDist(noseDist);
		}

		private void RegisterEyeDist(float avEyeDist)
		{
			_eyeDists.Add(avEyeDist);

			if (_eyeDists.Count > DataPointsHeld)
			{
				_eyeDists.RemoveAt(0);
			}
		}

		private void RegisterNoseDist(float noseDist)
		{
			_noseDists.Add(noseDist);

			if (_noseDists.Count > DataPointsHeld)
			{
				_noseDists.RemoveAt(0);
			}
		}

		public float GetHeadYaw()
		{
			if (!YawReady)
			{
				return 0f;
			}

			float avEyeDist = _eyeDists.Average();
			avEyeDist *= Buffer;

			// Example: an average of 0.05 becomes 0.06 with the buffer, and a left distance of
			// 0.09 gives (0.09 - 0.06) / 0.06 = 0.5, so -37.5 degrees; distances up to 1.2 times
			// the average give 0.
			bool looksLeft = _leftEyeDist > avEyeDist;
			bool looksRight = _rightEyeDist > avEyeDist;

			if (looksLeft)
			{
				float percent = Mathf.Clamp01((_leftEyeDist - avEyeDist) / avEyeDist);
				return -percent * MaxAngle;
			}
			else if (looksRight)
			{
				float percent = Mathf.Clamp01((_rightEyeDist - avEyeDist) / avEyeDist);
				return percent * MaxAngle;
			}

			return 0f;
		}

		public float GetHeadRoll()
		{
			// eyes align when head is not rolled, misalign when head is rolled
			Vector2 left = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EyeLeft);
			Vector2 right = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.EyeRight);

			// The angle of the eye-to-eye line is converted to degrees and negated; level eyes
			// give dy = 0 and a roll of 0.
			float dx = right.x - left.x;
			float dy = right.y - left.y;

			return -1 * Mathf.Atan2(dy, dx) * 180 / Mathf.PI;
		}

		public float GetHeadTilt()
		{
			if (!TiltReady)
			{
				return 0f;
			}

			Vector2 shoulderCenter = (Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft) +
			                          Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight)) / 2f;

			float noseDist = Vector2.Distance(shoulderCenter, Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.Nose));
			float avNoseDist = _noseDists.Average();
			avNoseDist *= Buffer;

			// The buffered average is doubled, so the ratio is 0.5 at 1.2 times the average and
			// maps to 0. For example, an average of 0.1 gives 0.24, so a distance of 0.24 gives
			// +50 degrees and 0 gives -50, keeping the output within ±50.
			return (Mathf.Clamp01(noseDist / (avNoseDist * 2)) - 0.5f) * 2f * MaxTiltAngle;
		}
	}
}
