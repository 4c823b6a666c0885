/*
 * Turns the player's tracked body into cycling input each frame: arm raises steer between lanes
 * and the character input's lean velocity sets the cyclist's speed. This only happens while a pose
 * is active, the cyclist has a lane, and the game is neither paused nor finished. When the
 * ChargeController is full a cooldown starts, during which speed is held at maximum and charge
 * drains; the full and empty events also detach and reattach the rider's feet. It raises events
 * for pedaling amount, lane-change starts and passed cyclists, and it knocks other cyclists off on
 * overlap collisions.
 */
using System;
using Activity.Cycling.Controllers;
using Activity.General;
using Activity.Cycling.Reminders;
using General;
using General.Attributes;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using UnityEngine;
using UnityEngine.Events;

namespace Activity.Cycling
{
	public class PlayerCycleInputController : CycleInputController
	{
		public event Action<CyclistController> PassedCyclistEvent = x => { };
		public event Action LaneChangeStartEvent = () => { };
		public event Action<float> PlayerPedalingEvent = x => { };

		public UnityEvent CrashedEvent = null;
		
		/// <summary>
		/// Distance ahead within which another cyclist in the same lane counts as blocking in
		/// IsBlockedOnLane.
		/// </summary>
		private readonly float _blockedDistance = 8f;
		/// <summary>
		/// TrySwitchLane interpolates between these two; with equal values the speed stays 4
		/// however long the arm is up.
		/// </summary>
		private readonly float _laneSwitchSpeedMin = 4f;
		private readonly float _laneSwitchSpeedMax = 4f;
		/// <summary>
		/// Cap on lean velocity; it is also the speed held during cooldown.
		/// </summary>
		private readonly float _maxInputVelocity = 3f;

		//Character velocity in zero to three is how many times a second the player has to 'pump' to maintain pedalling
		private readonly float _minKneeRaisesPerSecond = 0.25f;
		private readonly float _maxKneeRaisesPerSecond = 1.2f;

		[FindInScene]
		private CyclingActivityController _gameController = null;
		
		[FindInScene]
		private ChangeLaneReminder _changeLaneReminder = null;
		
		[FindInScene]
		private CooldownController _cooldownController = null;

		[GetComponent(Mode = GetComponentMode.IncludeChildren)]
		private ChargeController _chargeController = null;
		
		[GetComponent]
		private CharacterInput _characterInput = null;

		[SerializeField]
		private bool _debugInput = false;
		
		private InputValvotix.Skeleton.ArmLateralRaiseInput _armOutwardInput = null;
		private InputValvotix.Skeleton.ArmLateralRaiseInput _armInwardInput = null;

		/// <summary>
		/// Time of the latest arm-raise edge; TrySwitchLane ramps its speeds over the first second
		/// after it.
		/// </summary>
		private float _lastSwitchTime = 0f;

		private bool _leftArmRaised = false;
		private bool _rightArmRaised = false;

		private float _velocity = 0f;
		public override float Velocity => _velocity;

		public bool ArmRaised => _leftArmRaised || _rightArmRaised;

		private Side PlayingSide => Global.UserSettings.PlayingSide;
		
		protected override void Start()
		{
			base.Start();

			// Debug keyboard input is forced off outside the editor, whatever the serialized
			// value.
			if (!Application.isEditor)
				_debugInput = false;
			
			_chargeController.FullyChargedEvent += ChargeFull;
			_chargeController.ChargeEmptyEvent += ChargeEmpty;
			
			_armOutwardInput = new InputValvotix.Skeleton.ArmLateralRaiseInput(InputValvotix.Skeleton.ArmLateralRaiseInput.RaiseType.Outward);
			_armInwardInput = new InputValvotix.Skeleton.ArmLateralRaiseInput(InputValvotix.Skeleton.ArmLateralRaiseInput.RaiseType.Inward);
		}

		private void Update()
		{
			if (_debugInput)
			{
				// O moves the player 300 units ahead.
				if(Input.GetKeyDown(KeyCode.O))
					_cyclist.MoveCyclistTo(_cyclist.TotalDistanceTraveled + 300f, true);
			}
			
			// If any condition fails, neither speed nor lanes update and _velocity keeps its last
			// value.
			if (!Singleton<InputManager>.Instance.Sensor.HasActivePose 
			    || _cyclist.CurrentLane == null
			    || Singleton<GameTimeHelper>.Instance.Paused
			    || _gameController.Finished)
				return;
			
			var skeleton = Singleton<InputManager>.Instance.SkeletonFiltered;

			// Both interpreters read the same filtered skeleton each frame so HandleLaneSwitching
			// can map outward and inward raises by playing side.
			_armOutwardInput.Interpret(skeleton);
			_armInwardInput.Interpret(skeleton);

			HandlePedaling();

			HandleLaneSwitching();
		}

		private void ChargeEmpty()
		{
			_cooldownController.StopCooldown();
			_cyclist.VisualController.AttachFeetToPedals();
		}

		private void ChargeFull()
		{
			_cooldownController.StartCooldown();
			_cyclist.VisualController.DetachFeetFromPedals();
		}

		public void PassedCyclist(CyclistController cyclist)
		{
			PassedCyclistEvent.Invoke(cyclist);
		}

		private void HandlePedaling()
		{
			// During cooldown the player moves at full speed with no input, and charge drains by
			// elapsed time until the empty event ends the cooldown.
			if (_cooldownController.CoolingDown)
			{
				_velocity = _maxInputVelocity;
				_chargeController.Use(Time.deltaTime);
				return;
			}

			float leanVelocity = _characterInput.RawVelocity;

			// Anything above 2 jumps straight to 3, so 2.5 becomes 3 while 1.8 stays 1.8.
			if (leanVelocity > 2f)
				leanVelocity = _maxInputVelocity;
			
			// Uses the raw value with LerpUnclamped. For example, raw 1.5 gives 0.25 + 0.95·0.5 =
			// 0.725 raises per second, then multiplied by deltaTime into a per-frame amount.
			float leanModifier = (_characterInput.RawVelocity / _maxInputVelocity);

			float kneeMovementModifier = Mathf.LerpUnclamped(_minKneeRaisesPerSecond, _maxKneeRaisesPerSecond, leanModifier) * Time.deltaTime;
			
			PlayerPedalingEvent.Invoke(kneeMovementModifier);
			
			// With debug off, the second argument is negative infinity, so _velocity becomes
			// leanVelocity; with debug on, the vertical axis times 3 can raise it.
			_velocity = Mathf.Max(leanVelocity, _debugInput ? _velocity = Input.GetAxis("Vertical") * 3 : float.NegativeInfinity);
		}

		private void HandleLaneSwitching()
		{
			// Outside active play lane input is skipped, leaving the stored arm state unchanged.
			if (!_gameController.IsInGame)
				return;

			bool leftHandRaised;
			bool rightHandRaised;

			// With Both, each arm's outward raise steers to its own side. A one-sided player
			// steers toward that side with an outward raise and to the other side with an inward
			// raise of the same arm.
			switch (PlayingSide)
			{
				case Side.Both:
					leftHandRaised = _armOutwardInput.LeftHandRaised;
					rightHandRaised = _armOutwardInput.RightHandRaised;
					break;
				case Side.Left:
					leftHandRaised = _armOutwardInput.LeftHandRaised;
					rightHandRaised = _armInwardInput.LeftHandRaised;
					break;
				case Side.Right:
					leftHandRaised = _armInwardInput.RightHandRaised;
					rightHandRaised = _armOutwardInput.RightHandRaised;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Only a rising edge restarts the ramp timer and fires LaneChangeStartEvent; holding
			// the arm up does neither.
			if (!_leftArmRaised && leftHandRaised)
			{
				_lastSwitchTime = Time.time;
				LaneChangeStartEvent.Invoke();
			}

			if (!_rightArmRaised && rightHandRaised)
			{
				_lastSwitchTime = Time.time;
				LaneChangeStartEvent.Invoke();
			}

			// Stored before the debug axis is merged, so keyboard steering never fires
			// LaneChangeStartEvent.
			_leftArmRaised = leftHandRaised;
			_rightArmRaised = rightHandRaised;

			if (_debugInput)
			{
				float dummyLeftRight = Input.GetAxis("Horizontal");

				if (dummyLeftRight > 0)
					rightHandRaised = true;
				else if (dummyLeftRight < 0)
					leftHandRaised = true;
			}
			
			// Left takes the arm pose if both are raised, but both TrySwitchLane calls below still
			// run.
			if (leftHandRaised)
			{
				_cyclist.VisualController.RaiseArm(Side.Left);
			}
			else if (rightHandRaised)
			{
				_cyclist.VisualController.RaiseArm(Side.Right);
			}
			else
			{
				_cyclist.VisualController.LowerArm();
			}

			if (leftHandRaised)
			{
				TrySwitchLane(Side.Left);
			}

			if (rightHandRaised)
			{
				TrySwitchLane(Side.Right);
			}
			
			// AlignToCurrentLane runs on every frame that no arm is raised.
			if (!leftHandRaised && !rightHandRaised)
			{
				_cyclist.AlignToCurrentLane();
			}
		}

		private bool TrySwitchLane(Side s)
		{
			bool canSwitchLane = _cyclist.CanSwitchLane(s);
			
			var lane = _cyclist.GetLaneToSide(s);

			float timeForMax = 1f;
			
			// Ramps over one second from the last raise edge: after 0.5 s the modifier is 0.5 and
			// laneSetSpeed is 2.25, falling to 1 after a full second.
			float modifier = Mathf.Clamp((Time.time - _lastSwitchTime) / timeForMax, 0f, 1f);
			
			float laneSwitchSpeed = Mathf.Lerp(_laneSwitchSpeedMin, _laneSwitchSpeedMax, modifier);

			float laneSetSpeed = Mathf.Lerp(3.5f, 1f, modifier);

			// Moves toward the side lane whatever CanSwitchLane returned, and reports a lane
			// change to the reminder on every frame the arm is up.
			_cyclist.MoveTowardsLane(lane, laneSwitchSpeed, laneSetSpeed);
			_changeLaneReminder.ReportHasChangedLanes();

			if (!canSwitchLane && _cyclist.GetCyclistToSide(s) != null)
			{
				return false;
			}

			return false;
		}

		private void OnOverlapCollisionEntered(OverlapCollision oc)
		{
			// GetComponentInParent finds the cyclist owning the hit collider, and the comparison
			// skips the player's own colliders.
			CyclistController cc = oc.collider.GetComponentInParent<CyclistController>();

			if (cc != null && cc != _cyclist)
			{
				BumpedOtherCyclist(cc, oc);
			}
		}
		
		private void BumpedOtherCyclist(CyclistController otherCyclist, OverlapCollision oc)
		{
			// Knocked-off cyclists are skipped, so each bump knocks a cyclist off and fires
			// CrashedEvent once until it is reattached.
			if (otherCyclist.IsKnockedOff)
				return;
			
			Vector3 ccPosition = otherCyclist.GetVisualPosition();
			
			float force = 60f;
			// Pushes with force 60 along the other cyclist's up plus forward and schedules
			// reattachment after 25 seconds; the other cyclist must carry an
			// AICyclistReactionController.
			otherCyclist.KnockOffCyclist(ccPosition, otherCyclist.transform.up + otherCyclist.transform.forward, force);
			otherCyclist.ReAttachCyclistAfterDelay(25f);
			otherCyclist.GetComponent<AICyclistReactionController>().BumpCyclist();
			
			CrashedEvent.Invoke();
		}

		private bool IsBlockedOnLane()
		{
			// Only cyclists ahead and within _blockedDistance count; cyclists level with or behind
			// the player are ignored.
			foreach (var cc in _cyclist.CurrentLane._cyclists)
			{
				if(cc == _cyclist)
					continue;

				float deltaDistance = cc.TotalDistanceTraveled - _cyclist.TotalDistanceTraveled;

				if (deltaDistance > 0f)
				{
					if (Mathf.Abs(deltaDistance) < _blockedDistance)
						return true;
				}
			}

			return false;
		}
	}
}
