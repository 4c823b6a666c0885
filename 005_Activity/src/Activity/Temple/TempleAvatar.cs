/*
 * Keeps the temple avatar's hands following the tracked player. Each LateUpdate with an active
 * pose, a hand on the playing side is driven by its TempleAvatarHand from the pose skeleton, and a
 * hand on the other side is pinned to a fixed side transform. Awake must run first, since it finds
 * the IK controller and rig and measures the arm lengths both hand trackers use. A debug overlay
 * prints both hands' tracking state when debug display is on.
 */
using System;
using General;
using General.Debugging;
using InputValvotix;
using UnityEngine;
using Random = UnityEngine.Random;
using Globals = General.Globals;

namespace Activity.Temple
{
	public class TempleAvatar : MonoBehaviour
	{
		private AnimatorIKController _animatorIK;
		private CharacterRig _character;
		
		[SerializeField]
		private Transform _leftPalm;

		[SerializeField]
		private Transform _rightPalm;

		[SerializeField]
		private Transform _leftHandSidePosition;
		
		[SerializeField]
		private Transform _rightHandSidePosition;

		private TempleAvatarHand LeftHand
		{
			get;
			set;
		}

		private TempleAvatarHand RightHand
		{
			get;
			set;
		}

		public Transform GetPalmForSide(bool isLeftSide)
		{
			return isLeftSide ? _leftPalm : _rightPalm;
		}

		private void Awake()
		{
			_animatorIK = GetComponentInChildren<AnimatorIKController>();
			// _animatorIK has to be found before this call, and _character before InitializeInput,
			// which reads its bone positions.
			SetHandsIKEnabled(true);
			_character = GetComponentInChildren<CharacterRig>();
			InitializeInput();
		}

		private void LateUpdate()
		{
			// Without an active pose the IK targets keep their last positions.
			if (!Globals.Singleton<InputManager>.Instance.Sensor.HasActivePose)
			{
				return;
			}

			AlignCharacterArmsWithSkeleton();
		}

		private void OnGUI()
		{
			if (!Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.DebugHelper.DebugVisible)
			{
				return;
			}

			// Draws a 150-pixel strip along the bottom of the screen.
			var rect = new Rect(0, Screen.height - 150, Screen.width, 150);
			var style = new GUIStyle
			{
				fontSize = 35,
				normal = { textColor = Color.blue },
				alignment = TextAnchor.LowerCenter
			};
			string message = LeftHand.DebugMessage() + "\n" +
			                 RightHand.DebugMessage();
			DebugToScreen.OnGUIWatchLog(rect, message, style);
		}

		public void SetHandsIKEnabled(bool active)
		{
			_animatorIK.LeftHand.Enabled = active;
			_animatorIK.RightHand.Enabled = active;
		}
		
		private void InitializeInput()
		{
			// Lengths come from the right arm as posed at Awake and serve both hands, so the
			// avatar's arms are taken as symmetric.
			Vector3 rightElbowToShoulder =
				_character.CharacterRightElbow.position - _character.CharacterRightShoulder.position;
			Vector3 rightHandToElbow = _character.CharacterRightHand.position - _character.CharacterRightElbow.position;
			float upperArmLen = rightElbowToShoulder.magnitude;
			float forearmLen = rightHandToElbow.magnitude;
			
			LeftHand = new TempleAvatarHand(Globals.Side.Left, upperArmLen, forearmLen);
			RightHand = new TempleAvatarHand(Globals.Side.Right, upperArmLen, forearmLen);
		}
		
		private void AlignCharacterArmsWithSkeleton()
		{
			Globals.Side side = GlobalBehaviours.Global.UserSettings.PlayingSide;

			// A side not included in the playing side is never tracked; its hand is set to the
			// side transform's position instead, every frame.
			if (Globals.SideHelper.IncludesLeft(side))
			{
				AlignHandWithPose(Globals.Side.Left);
			}
			else
			{
				PlaceHandOnSide(Globals.Side.Left);
			}

			if (Globals.SideHelper.IncludesRight(side))
			{
				AlignHandWithPose(Globals.Side.Right);
			}
			else
			{
				PlaceHandOnSide(Globals.Side.Right);
			}
		}

		private void AlignHandWithPose(Globals.Side side)
		{
			TempleAvatarHand avatarHand = side==Globals.Side.Left ? LeftHand : RightHand;
			GetBodyParts(side, out var characterShoulder, out var handLimb, out var elbowLimb);
			avatarHand.UpdatePosition(characterShoulder, elbowLimb, handLimb, this.transform);
		}

		public void GetBodyParts(Globals.Side side, out Transform characterShoulder, out Transform handLimb, out Transform elbowLimb)
		{
			switch (side)
			{
				case Globals.Side.Left:
					characterShoulder = _character.CharacterLeftShoulder;
					handLimb = _animatorIK.LeftHand.Transform;
					elbowLimb = _animatorIK.LeftElbow.Transform;
					break;
				case Globals.Side.Right:
					characterShoulder = _character.CharacterRightShoulder;
					handLimb = _animatorIK.RightHand.Transform;
					elbowLimb = _animatorIK.RightElbow.Transform;
					break;
				default:
					// Only Left and Right are valid; any other side value throws.
					throw new ArgumentOutOfRangeException(nameof(side), side, null);
			}
		}
		
		private void PlaceHandOnSide(Globals.Side side)
		{
			Transform hand = side == Globals.Side.Left ? _animatorIK.LeftHand.Transform : _animatorIK.RightHand.Transform;
			Transform sidePos = side == Globals.Side.Left ? _leftHandSidePosition : _rightHandSidePosition;
			
			hand.position = sidePos.position;
		}
	}
}
