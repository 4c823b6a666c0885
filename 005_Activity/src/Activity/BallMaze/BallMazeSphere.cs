/*
 * Drives the player ball. Each physics step it probes the ground below, turns calibrated input
 * into force and caps its speed, and each frame it restores the drag and control lost to bounces.
 * The downward ray also feeds the terrain effects, challenge sections and spline tracker found in
 * the scene. Hits on bouncy obstacles go to BounceOff, which uses the velocity saved during the
 * last ControlBallForce call, while wall hits only decide whether to play a sound. SetCanMove
 * pauses all of this by making the body kinematic.
 */
using DG.Tweening;
using FluffyUnderware.Curvy;
using General.Attributes;
using General.Utilities;
using System.Collections.Generic;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using General;

namespace Activity.BallMaze
{
	public class BallMazeSphere : ValvotixMonoBehaviour
	{
		[FindInScene]
		private BallMazeActivityController _activityController;
		[FindInScene]
		private BallMazeObstacleSounds _obstacleSounds;
		[FindInScene]
		private BallMazeTrunkFlexDetector _trunkFlexDetector;
		
		// Read only
		public Rigidbody Rigidbody => _rigidBody;
		public List<BallMazeAdvancedSection> ChallengeAreasSinceLastCheckpoint { get; private set; } = new List<BallMazeAdvancedSection>();
		/// <summary>
		/// The ray reaches just past the collider's bottom: half its height plus 1 cm.
		/// </summary>
		public float GroundCheckDist => _collider.bounds.extents.y + GroundCheckBuffer;
		public bool IsOnGround { get; private set; }
		/// <summary>
		/// Scales with ball size, so a ball 1 unit wide is capped at 23 units per second.
		/// </summary>
		private float MaxVelocity => 23f * BallSize;
		private float BounceVelocityMagnitude => 12f;
		private float VelocityAlignmentMagnitude => 13f;

		// Individual ball stats
		public float BallSize { get; private set; }
		private float _defaultDrag;
		private float _forwardInput;
		private float _lateralAngle;
		private Vector3 _playerInputForce;

		// Checkpoint checking
		private Vector3 _currentVelocity;

		// Components
		[GetComponent]
		private Rigidbody _rigidBody;
		[GetComponent]
		private Collider _collider;

		private float _currentDrag;
		[FindInScene]
		private BallMazeInput _input;
		/// <summary>
		/// Multiplier on input force; Recover moves it back toward 1 whenever it is lower.
		/// </summary>
		private float _playerControlAmount = 1f;
		[FindInScene]
		private BallMazeDistanceChecker _distanceChecker;

		private const float MinSpeedThreshold = 5f;
		private const float MinSpeedReductionRatio = 0.5f;

		// Sounds
		private Vector3 _previousVelocity;
		
		// Splines
		public CurvySpline LastSpline { get; private set; }

		private const float AirControl = .1f;
		private const float RecoveryTime = 1.5f;
		private bool _canMove;
		private const float GroundCheckBuffer = .01f;

		protected override void Awake()
		{
			base.Awake();
			// BallSize is the collider's world width, so every force and speed limit below scales
			// with the ball's real size.
			BallSize = _collider.bounds.size.x;
			// The damping set in the editor is the value that bounces subtract from and that
			// recovery returns to.
			_defaultDrag = _rigidBody.linearDamping;
			_currentDrag = _defaultDrag;
			// _canMove starts false, so this first call is not skipped and the body is made
			// non-kinematic.
			SetCanMove(true);
		}

		private void Update()
		{
			Recover();
			UpdateDrag();
		}

		private void UpdateDrag()
		{
			// Damping only acts on the ground; in the air the ball keeps its momentum.
			_rigidBody.linearDamping = IsOnGround ? _currentDrag : 0f;
		}

		private void FixedUpdate()
		{
			if (!_canMove)
			{
				return;
			}
			// Saved before this step's forces, so OnCollisionEnter can compare speed before and
			// after a wall hit.
			_previousVelocity = _rigidBody.linearVelocity;
			CheckForOnGround();
			ControlBallForce();
			ClampVelocity();
		}

		private void OnGUI()
		{
			_input.OnGUI_Debug();
		}

		private void CheckForOnGround()
		{
			IsOnGround = false;
			// The ray starts at the ball's center, so a surface counts as ground only within 1 cm
			// of the collider's bottom.
			if (Physics.Raycast(new Ray(transform.position, Vector3.down), out var hitInfo, GroundCheckDist))
			{
				IsOnGround = true;
				var groundHit = hitInfo.transform;

				// Call ball react to terrain
				var ballTerrain = groundHit.GetComponentInParent<BallReactTerrain>();
				if(ballTerrain != null)
				{
					// Runs on every physics step while the ball rests on that terrain, so effects
					// such as a conveyor push keep acting.
					ballTerrain.TerrainEffect(this);
				}

				var challengeArea = groundHit.GetComponentInParent<BallMazeAdvancedSection>();
				if (challengeArea != null)
				{
					// The section's own flag stops it from being added twice; the list is emptied
					// only by ClearChallengeAreasSinceCheckpoint.
					if (!challengeArea.HasBeenRegistered)
					{
						ChallengeAreasSinceLastCheckpoint.Add(challengeArea);
						challengeArea.RegisterAndActivate(this);
					}
				}

				var splinePath = groundHit.GetComponentInParent<BallMazePathCreator>();
				if (splinePath != null)
				{
					// LastSpline keeps the last path touched, even while the ball is airborne or
					// on ground that is not a path.
					var spline = splinePath.GetComponentInChildren<InputSplinePath>().Spline;
					_distanceChecker.RegisterCurrentSpline(spline);
					LastSpline = spline;
				}
			}
		}

		private void ControlBallForce()
		{
			// Before calibration no force is applied, but ground checks and speed clamping still
			// run.
			if (!_input.Calibrated)
			{
				return;
			}
			
			_forwardInput = _input.ForwardInput;
			_lateralAngle = _input.LateralAngle;
			// With BallSize 1, full forward input gives a force of 130 and full backward input
			// only 26 after the 0.2 factor; in the air both drop to a tenth.
			float forwardMultiplier = 130f * BallSize;
			float lateralMultiplier = 1.23f * BallSize;
			
			float forwardForce = _forwardInput * forwardMultiplier;
			float lateralForce = _lateralAngle * lateralMultiplier;
			if (_forwardInput < 0f)
			{
				forwardForce *= .2f;
			}
			_playerInputForce = new Vector3(lateralForce, 0, forwardForce);
			
			
			// The flex detector receives the force before the air reduction and the control
			// scaling.
			_trunkFlexDetector.RegisterInputVector(new Vector2(lateralForce, forwardForce));

			if (!IsOnGround)
			{
				_playerInputForce *= AirControl;
			}
			
			// AddForce only takes effect in the physics step, so the velocity saved just after is
			// the one before this force; BounceOff treats it as the incoming velocity.
			_rigidBody.AddForce(_playerInputForce * _playerControlAmount);

			// Checkpoints
			_currentVelocity = _rigidBody.linearVelocity;
		}

		private void ClampVelocity()
		{
			// All three axes are clamped together, so a fast fall also counts toward the limit.
			if (_rigidBody.linearVelocity.magnitude > MaxVelocity)
			{
				_rigidBody.linearVelocity = _rigidBody.linearVelocity.normalized * MaxVelocity;
			}
		}

		private void OnCollisionEnter(Collision coll)
		{
			if (_activityController.Finished)
			{
				return;
			}

			// A bouncy obstacle takes priority over a wall side and skips the wall sound check.
			var bouncy = coll.gameObject.GetComponentInChildren<BouncyObstacle>();
			var ballMazeWallSide = coll.gameObject.GetComponentInParent<BallMazeWallSide>();

			if (bouncy != null)
			{
				bouncy.OnBounce?.Invoke(); // Play bounce animation
				BounceOff(GameMath.GetAverageCollisionPoint(coll), bouncy.Bounciness);
				_obstacleSounds.PlayBounceSound();
				return;
			}
			
			if (ballMazeWallSide != null)
			{
				float prevSpeed = _previousVelocity.magnitude;
				float currentSpeed = _rigidBody.linearVelocity.magnitude;
				
				// Speed going from 10 to 4 gives 0.6, which is enough for a sound; hits slower
				// than 5 stay silent.
				float reductionRatio = 1f - currentSpeed / prevSpeed;
				
				if (prevSpeed >= MinSpeedThreshold && reductionRatio >= MinSpeedReductionRatio)
				{
					_obstacleSounds.PlayWallSound();
				}
			}
		}

		private void Recover()
		{
			if (_currentDrag < _defaultDrag)
			{
				// Drag climbs back linearly, from zero to the default in 1.5 s.
				_currentDrag = Mathf.MoveTowards(_currentDrag, _defaultDrag, Time.deltaTime / RecoveryTime * _defaultDrag);
			}

			if (_playerControlAmount < 1f)
			{
				// Control likewise goes from 0 to full in 1.5 s.
				_playerControlAmount = Mathf.MoveTowards(_playerControlAmount, 1f, Time.deltaTime / RecoveryTime);
			}
		}

		public void BounceOff(Vector3 impactPoint, float bounciness)
		{
			// Bounciness 0.5 removes half the default drag; the clamp keeps drag between zero and
			// the default, and Recover then restores it.
			_currentDrag -= _defaultDrag * bounciness;
			_currentDrag = Mathf.Clamp(_currentDrag, 0f, _defaultDrag);
			var forwardVelocity = _currentVelocity.magnitude / MaxVelocity;
			var currentDirection = _currentVelocity.normalized;
			// Pushes away from the contact point; a hit from above has its normal flattened, so
			// the bounce never drives the ball downward.
			var surfaceNormal = (transform.position - impactPoint).normalized;
			if(surfaceNormal.y < 0)
			{
				surfaceNormal.y = 0;
				surfaceNormal = surfaceNormal.normalized;
			}
			// Alignment is 1 when the ball heads straight at the contact point (180° from the
			// normal) and 0 when it moves directly away.
			var alignment = Vector3.Angle(currentDirection, surfaceNormal) / 180f;
			// Replaces the velocity outright. For example, bounciness 0.5 and a head-on hit at
			// half of max speed give 12*0.5 + 13*1*0.5 = 12.5 along the normal.
			_rigidBody.linearVelocity = surfaceNormal
			                  * (BounceVelocityMagnitude * bounciness + VelocityAlignmentMagnitude * alignment *
				                  forwardVelocity
			                  );
		}

		public void SetCanMove(bool canMove)
		{
			if(canMove == _canMove)
			{
				return;
			}

			_canMove = canMove;
			// While kinematic, gravity and collisions no longer move the ball, and FixedUpdate
			// also skips input.
			_rigidBody.isKinematic = !canMove;
		}

		public void ClearChallengeAreasSinceCheckpoint()
		{
			// A new list is made instead of calling Clear, so lists already read from the property
			// keep their contents.
			ChallengeAreasSinceLastCheckpoint = new List<BallMazeAdvancedSection>();
		}
	}
}
