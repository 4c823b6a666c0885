/*
 * Turns body-pose landmarks from the shared input skeleton into two steering values each frame.
 * ForwardInput is clamped to -0.1..0.8 and LateralAngle to ±60 degrees. Update runs a fixed
 * pipeline: read joints, derive a nose-height ratio and a face-width ratio normalised by body
 * size, buffer about a second of those ratios, compute two lateral angles, then two forward
 * estimates. Each forward estimate is compared with a calibrated baseline and divided by a factor
 * that grows with lateral lean. Calibrate turns the buffered ratios into baselines, and UI buttons
 * cycle which estimate or combination feeds each output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using General;
using General.Attributes;
using General.Debugging;
using General.Globals;
using General.Utilities;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using InputValvotix;
using MoveNet = InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Activity.BallMaze
{
	public class BallMazeInput : ValvotixMonoBehaviour
	{
		/// <summary>
		/// One frame's ratios plus the skeleton timestamp, which drives both pruning and duplicate
		/// rejection in the calibration buffer.
		/// </summary>
		private struct CalibrationDataPoint
		{
			public float NoseHeightRatio { get; set; }
			public float FaceWidthRatio { get; set; }
			public float TimeStamp { get; set; }
		}
		
		public enum ForwardMode
		{
			Combined_Max,
			NoseHeight,
			FaceWidth,
		}
		
		public enum LateralMode
		{
			Combined_Avg,
			ShoulderAngle,
			DeltaX,
		}
		
		/// <summary>
		/// Buffer length in the units of Skeleton.Timestamp; samples older than the latest
		/// timestamp minus this are dropped.
		/// </summary>
		private const float CalibrationTimeWindow = 1f;
		
		/// <summary>
		/// Multiply the deviation from calibration, e.g. a nose-height ratio 0.1 below its baseline
		/// yields 2.5 × 0.1 = 0.25 before dampening.
		/// </summary>
		private const float NoseHeightInput_ForwardInputScalingFactor = 2.5f;
		private const float FaceWidthInput_ForwardInputScalingFactor = 2.5f;
		private const float MinForwardInput = -0.1f;
		private const float MaxForwardInput = 0.8f;
		
		private const float MaxLateralAngle = 60f;
		/// <summary>
		/// Input range handed to GameMath.ScaleRangeWithLimiter when turning an absolute lateral
		/// angle into a dampen factor.
		/// </summary>
		private const float MinLateralThresholdForDampening = 5f;
		private const float MaxLateralThresholdForDampening = 20f;
		
		/// <summary>
		/// Dividers for the forward estimates: 1 leaves an estimate unchanged, and face width may
		/// be divided by up to 2, nose height by up to 1.5.
		/// </summary>
		private const float MinDampenFactor = 1f;
		private const float MaxDampenFactor_ForNoseHeight = 1.5f;
		private const float MaxDampenFactor_ForFaceWidth = 2f;
		/// <summary>
		/// Turns the hip-normalised shoulder-over-hip offset into degree-like units, e.g. an offset
		/// of 0.2 hip widths gives 10.
		/// </summary>
		private const float LateralAngleDeltaXScalingFactor = 50f;

		private Vector2 _nose;
		private Vector2 _earLeft;
		private Vector2 _earRight;
		private Vector2 _shoulderLeft;
		private Vector2 _shoulderRight;
		private Vector2 _shoulderMid;
		private Vector2 _hipLeft;
		private Vector2 _hipRight;
		private Vector2 _hipMid;

		private readonly List<CalibrationDataPoint> _calibrationData = new List<CalibrationDataPoint>();
		/// <summary>
		/// Baselines set by Calibrate; while either is approximately zero, its forward estimate is
		/// forced to 0.
		/// </summary>
		private float _calibratedNoseHeightRatio;
		private float _calibratedFaceWidthRatio;
		
		private float _noseToShoulder;
		private float _shoulderToHip;
		private float _noseHeightRatio;
		
		private float _earsProjectedDistance;
		private float _hipDistance;
		private float _faceWidthRatio;

		private float _dampenFactor_forNoseHeight;
		private float _dampenFactor_forFaceWidth;
		
		private float _forwardInput_withNoseHeight;
		private float _forwardInput_withFaceWidth;

		private float _lateralAngle_withShoulderAngle;
		private float _lateralAngle_withDeltaX;
		
		private ForwardMode _selectedInputType;

		private PoseSkeleton Skeleton { get; set; }
		/// <summary>
		/// True only when the nose-height baseline is positive, so a zero or negative average
		/// leaves this false even after Calibrate; the face-width baseline plays no part.
		/// </summary>
		public bool Calibrated => _calibratedNoseHeightRatio > 0f;
		
		private ForwardMode ForwardInputMode { get; set; }
		private LateralMode LateralInputMode { get; set; }
		public float ForwardInput { get; private set; }
		public float LateralAngle { get; private set; }
		
		private DebugHelper DebugHelper { get; set; }
		
		[SerializeField] private TextMeshProUGUI _debugText;
		[SerializeField] private Button _calibrateButton;
		[SerializeField] private Button _forwardModeToggleButton;
		[SerializeField] private Button _lateralModeToggleButton;

		/// <summary>
		/// Wires the optional buttons and labels the mode buttons up front so they show the default
		/// modes (the enums' first members) before any click.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			Skeleton = Singleton<InputManager>.Instance.Skeleton;
			DebugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
			
			if (_calibrateButton != null)
			{
				_calibrateButton.onClick.AddListener(Calibrate);
			}
			
			if (_forwardModeToggleButton != null)
			{
				_forwardModeToggleButton.onClick.AddListener(OnToggleForwardInput);
				UpdateForwardModeButtonText(ForwardInputMode);
			}

			if (_lateralModeToggleButton != null)
			{
				_lateralModeToggleButton.onClick.AddListener(OnToggleLateralInput);
				UpdateLateralModeButtonText(LateralInputMode);
			}
		}

		/// <summary>
		/// The order matters: joints precede both ratios, the face-width step sets _hipDistance
		/// that the lateral step reads, the calibration sample takes this frame's ratios, and both
		/// lateral angles must exist before GetDampenFactor runs.
		/// </summary>
		private void Update()
		{
			UpdateJointPositions();
			UpdateNoseHeightInputRatio();
			UpdateFaceWidthInputRatio();

			UpdateCalibrationData();
			UpdateLateralInput();
			
			UpdateForwardInputWithNoseHeight();
			UpdateForwardInputWithFaceWidth();
			FinalizeForwardInput();

			UpdateDebugText();
		}

		#region Input Updates

		private void UpdateJointPositions()
		{
			_nose = Skeleton.GetPosition(MoveNet.BodyPart.Nose);

			_shoulderLeft = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
			_shoulderRight = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);
			_shoulderMid = (_shoulderLeft + _shoulderRight) / 2f;

			_hipLeft = Skeleton.GetPosition(MoveNet.BodyPart.HipLeft);
			_hipRight = Skeleton.GetPosition(MoveNet.BodyPart.HipRight);
			_hipMid = (_hipLeft + _hipRight) / 2f;
		}

		/// <summary>
		/// Signed distance from the nose to the point GameMath.GetClosestPointOnLineSegment returns
		/// for the shoulder segment, divided by shoulder-to-hip length so overall body size in the
		/// image cancels out. Example: nose 0.12 above, torso 0.30 gives 0.4; a zero torso length
		/// yields 0.
		/// </summary>
		private void UpdateNoseHeightInputRatio()
		{
			var closestShoulderPoint = GameMath.GetClosestPointOnLineSegment(_nose, _shoulderLeft, _shoulderRight);
			_noseToShoulder = Vector3.Distance(_nose, closestShoulderPoint);
			
			if (_nose.y - closestShoulderPoint.y < 0)	// nose is lower than the shoulder line
			{
				_noseToShoulder *= -1f;
			}
			
			_shoulderToHip = Vector3.Distance(_shoulderMid, _hipMid);
			_noseHeightRatio = _shoulderToHip > 0 ? _noseToShoulder / _shoulderToHip : 0f;
		}

		/// <summary>
		/// Projects the ear vector onto the hip vector and divides its length by hip width, e.g.
		/// 0.06 along the hip axis with hips 0.12 apart gives 0.5. Also stores _hipDistance for
		/// UpdateLateralInput; coincident hips yield 0.
		/// </summary>
		private void UpdateFaceWidthInputRatio()
		{
			_earLeft = Skeleton.GetPosition(MoveNet.BodyPart.EarLeft);
			_earRight = Skeleton.GetPosition(MoveNet.BodyPart.EarRight);
			var earDirection = _earLeft - _earRight;

			var hipDirection = _hipLeft - _hipRight;

			var projection = Vector3.Project(earDirection, hipDirection);
			_earsProjectedDistance = projection.magnitude;
			_hipDistance = hipDirection.magnitude;

			_faceWidthRatio = _hipDistance > 0 ? _earsProjectedDistance / _hipDistance : 0;
		}

		/// <summary>
		/// Prunes old samples, then appends unless the newest stored sample has approximately the
		/// same timestamp, so frames that reuse one skeleton sample are not counted twice; after
		/// any call the buffer holds at least one sample.
		/// </summary>
		private void UpdateCalibrationData()
		{
			var timestamp = Skeleton.Timestamp;
			_calibrationData.RemoveAll(p => p.TimeStamp < timestamp - CalibrationTimeWindow);
			
			var newData = new CalibrationDataPoint
						  {
							  FaceWidthRatio = _faceWidthRatio,
							  NoseHeightRatio = _noseHeightRatio,
							  TimeStamp = timestamp,
						  };
			
			if (_calibrationData.Count > 0)
			{
				if (!Mathf.Approximately(_calibrationData.Last().TimeStamp, timestamp))
				{
					_calibrationData.Add(newData);
				}
			}
			else
			{
				_calibrationData.Add(newData);
			}
		}

		private void UpdateLateralInput()
		{
			// Negated shoulder-line angle in degrees; level shoulders with the right one at larger
			// x read 0.
			_lateralAngle_withShoulderAngle = -Mathf.Atan2(_shoulderRight.y - _shoulderLeft.y, _shoulderRight.x - _shoulderLeft.x) * Mathf.Rad2Deg;
			
			var deltaX = _shoulderMid.x - _hipMid.x;
			var deltaX_normalized = _hipDistance > 0 ? deltaX / _hipDistance : 0;
			_lateralAngle_withDeltaX = LateralAngleDeltaXScalingFactor * deltaX_normalized;
			
			switch (LateralInputMode)
			{
				case LateralMode.Combined_Avg:
					// Example: 8 and 12 average to 10 before the ±60 clamp.
					LateralAngle = (_lateralAngle_withShoulderAngle + _lateralAngle_withDeltaX) / 2f;
					break;
				case LateralMode.ShoulderAngle:
					LateralAngle = _lateralAngle_withShoulderAngle;
					break;
				case LateralMode.DeltaX:
					LateralAngle = _lateralAngle_withDeltaX;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			LateralAngle = Mathf.Clamp(LateralAngle, -MaxLateralAngle, MaxLateralAngle);
		}
		
		/// <summary>
		/// Positive when the nose-height ratio falls below its baseline: baseline 0.40, current
		/// 0.30 gives 2.5 × 0.10 = 0.25, then divided by the dampen factor.
		/// </summary>
		private void UpdateForwardInputWithNoseHeight()
		{
			var hasNoseHeightData = !Mathf.Approximately(_calibratedNoseHeightRatio, 0) && !Mathf.Approximately(_noseHeightRatio, 0);
			_forwardInput_withNoseHeight = hasNoseHeightData ? NoseHeightInput_ForwardInputScalingFactor * -(_noseHeightRatio - _calibratedNoseHeightRatio) : 0f; 
			_dampenFactor_forNoseHeight = GetDampenFactor(MinDampenFactor, MaxDampenFactor_ForNoseHeight);
			_forwardInput_withNoseHeight /= _dampenFactor_forNoseHeight;
		}

		/// <summary>
		/// Relative change against the baseline: baseline 0.50, current 0.55 gives 2.5 × (1.1 − 1)
		/// = 0.25 before dampening; the zero checks also keep the baseline out of a division by
		/// zero.
		/// </summary>
		private void UpdateForwardInputWithFaceWidth()
		{
			var hasFaceWidthData = !Mathf.Approximately(_calibratedFaceWidthRatio, 0) && !Mathf.Approximately(_faceWidthRatio, 0);
			_forwardInput_withFaceWidth = hasFaceWidthData ? FaceWidthInput_ForwardInputScalingFactor * (_faceWidthRatio / _calibratedFaceWidthRatio - 1) : 0f;
			_dampenFactor_forFaceWidth = GetDampenFactor(MinDampenFactor, MaxDampenFactor_ForFaceWidth);
			_forwardInput_withFaceWidth /= _dampenFactor_forFaceWidth;
		}

		/// <summary>
		/// Maps both absolute lateral angles through the 5..20 input range and keeps the larger
		/// factor, so the stronger lean measure sets the damping; e.g. 1.2 and 1.4 return 1.4,
		/// cutting the estimate to about 71 percent.
		/// </summary>
		private float GetDampenFactor(float minDampenFactor, float maxDampenFactor)
		{
			var shoulderAngleDampenFactor = GameMath.ScaleRangeWithLimiter(Mathf.Abs(_lateralAngle_withShoulderAngle), 
																		   MinLateralThresholdForDampening,
																		   MaxLateralThresholdForDampening, 
																		   minDampenFactor, maxDampenFactor);
			
			var deltaXDampenFactor = GameMath.ScaleRangeWithLimiter(Mathf.Abs(_lateralAngle_withDeltaX), 
																	MinLateralThresholdForDampening,
																	MaxLateralThresholdForDampening, 
																	minDampenFactor, maxDampenFactor);

			return Mathf.Max(shoulderAngleDampenFactor, deltaXDampenFactor);
		}

		/// <summary>
		/// In Combined_Max a tie is labelled NoseHeight for the debug readout; the final clamp
		/// admits small negative values but caps forward ones at 0.8.
		/// </summary>
		private void FinalizeForwardInput()
		{
			switch (ForwardInputMode)
			{
				case ForwardMode.Combined_Max:
					ForwardInput = Mathf.Max(_forwardInput_withNoseHeight, _forwardInput_withFaceWidth);
					_selectedInputType = _forwardInput_withNoseHeight >= _forwardInput_withFaceWidth ? ForwardMode.NoseHeight : ForwardMode.FaceWidth;
					break;
				case ForwardMode.NoseHeight:
					ForwardInput = _forwardInput_withNoseHeight;
					_selectedInputType = ForwardMode.NoseHeight;
					break;
				case ForwardMode.FaceWidth:
					ForwardInput = _forwardInput_withFaceWidth;
					_selectedInputType = ForwardMode.FaceWidth;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			ForwardInput = Mathf.Clamp(ForwardInput, MinForwardInput, MaxForwardInput);
		}
		
		#endregion
		#region Calibration

		/// <summary>
		/// Enumerable.Average throws on an empty buffer, which only happens before the first
		/// Update.
		/// </summary>
		public void Calibrate()
		{
			_calibratedNoseHeightRatio = GetAverageNoseHeightRatio();
			_calibratedFaceWidthRatio = GetAverageFaceWidthRatio();
		}

		private float GetAverageNoseHeightRatio()
		{
			return _calibrationData.Average(p => p.NoseHeightRatio);
		}

		private float GetAverageFaceWidthRatio()
		{
			return _calibrationData.Average(p => p.FaceWidthRatio);
		}

		#endregion
		#region Debugging

		
		private void UpdateDebugText()
		{
			if (_debugText == null)
			{
				return;
			}
			
			var builder = new StringBuilder();
			
			builder.AppendLine($"Y nose,hips,shld: {_nose.y:F2}, {_shoulderMid.y:F2}, {_hipMid.y:F2}");
			
			builder.AppendLine($"noseToShldDist : {_noseToShoulder:F2}");
			builder.AppendLine($"shldToHipDist : {_shoulderToHip:F2}");
			builder.AppendLine($"NoseHeightRatio (calib.): {_calibratedNoseHeightRatio:F2}");
			builder.AppendLine($"* NoseHeightRatio: {_noseHeightRatio:F2}");
			builder.AppendLine($"** FWD-noseY: {_forwardInput_withNoseHeight:F2} [D: {_dampenFactor_forNoseHeight:F1}]");

			builder.AppendLine("---");
			
			builder.AppendLine($"earProjDist : {_earsProjectedDistance:F2}");
			builder.AppendLine($"hipDist : {_hipDistance:F2}");
			builder.AppendLine($"FaceWidthRatio (calib.): {_calibratedFaceWidthRatio:F2}");
			builder.AppendLine($"* FaceWidthRatio: {_faceWidthRatio:F2}");
			builder.AppendLine($"** FWD-faceW: {_forwardInput_withFaceWidth:F3} [D: {_dampenFactor_forFaceWidth:F1}]");

			builder.AppendLine("---");
			
			builder.AppendLine($"*** FWD INPUT: {ForwardInput:F2}");
			builder.AppendLine($"- InputUsed: {_selectedInputType}");
			builder.AppendLine($"- Mode: {ForwardInputMode}");

			builder.AppendLine("---");
			
			builder.AppendLine($"*** LAT INPUT: {LateralAngle:F1}");
			builder.AppendLine($"- LAT w/ shldAngl: {_lateralAngle_withShoulderAngle:F1}");
			builder.AppendLine($"- LAT w/ deltaX: {_lateralAngle_withDeltaX:F1}");
			builder.AppendLine($"- Mode: {LateralInputMode}");

			_debugText.text = builder.ToString();
		}

		/// <summary>
		/// Compact forward-input readout for the on-screen watch log, written only while debug is
		/// visible.
		/// </summary>
		public void OnGUI_Debug()
		{
			if (DebugHelper.DebugVisible)
			{
				var builder = new StringBuilder();
				builder.AppendLine($"F-h:{_forwardInput_withNoseHeight:F2}[D:{_dampenFactor_forNoseHeight:F1}] | R:{_noseHeightRatio:F2} | C:{_calibratedNoseHeightRatio:F2} | N:{_noseToShoulder:F2} | S:{_shoulderToHip:F2}");
				builder.Append($"F-w:{_forwardInput_withFaceWidth:F2}[D:{_dampenFactor_forFaceWidth:F1}] | R:{_faceWidthRatio:F2} | C:{_calibratedFaceWidthRatio:F2} | N:{_earsProjectedDistance:F2} | S:{_hipDistance:F2}");

				DebugToScreen.OnGUIWatchLog(builder.ToString());
			}
		}

		#endregion
		#region Toggling

		/// <summary>
		/// Cycles Combined_Max, NoseHeight, FaceWidth and back; the new mode applies at the next
		/// FinalizeForwardInput.
		/// </summary>
		private void OnToggleForwardInput()
		{
			switch (ForwardInputMode)
			{
				case ForwardMode.Combined_Max:
					ForwardInputMode = ForwardMode.NoseHeight;
					break;
				case ForwardMode.NoseHeight:
					ForwardInputMode = ForwardMode.FaceWidth;
					break;
				case ForwardMode.FaceWidth:
					ForwardInputMode = ForwardMode.Combined_Max;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			UpdateForwardModeButtonText(ForwardInputMode);
		}

		private void UpdateForwardModeButtonText(ForwardMode mode)
		{
			if (_forwardModeToggleButton != null)
			{
				_forwardModeToggleButton.GetComponentInChildren<TextMeshProUGUI>().text = $"Forward: {mode}";
			}
		}

		/// <summary>
		/// Cycles Combined_Avg, ShoulderAngle, DeltaX and back; used from the next
		/// UpdateLateralInput.
		/// </summary>
		private void OnToggleLateralInput()
		{
			switch (LateralInputMode)
			{
				case LateralMode.Combined_Avg:
					LateralInputMode = LateralMode.ShoulderAngle;
					break;
				case LateralMode.ShoulderAngle:
					LateralInputMode = LateralMode.DeltaX;
					break;
				case LateralMode.DeltaX:
					LateralInputMode = LateralMode.Combined_Avg;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			UpdateLateralModeButtonText(LateralInputMode);
		}

		private void UpdateLateralModeButtonText(LateralMode mode)
		{
			if (_lateralModeToggleButton != null)
			{
				_lateralModeToggleButton.GetComponentInChildren<TextMeshProUGUI>().text = $"Lateral: {mode}";
			}
		}

		#endregion
	}
}
