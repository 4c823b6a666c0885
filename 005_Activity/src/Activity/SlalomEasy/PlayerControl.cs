/*
 * Runs the player's per-frame movement and feedback while the game accepts input. The input's
 * weight shift ratio moves the player sideways with a factor of 3.75 and the camera with 1.25,
 * both are grounded on the game's ground layer, and the mesh rotation, lean and squat animation
 * and carving sound follow from the new lateral position. Obstacle hits reported by
 * PlayerCollisionManager halve spline speed, shake the camera and play a hit sound, while
 * successes play a reward sound.
 */
using System.Collections;
using Activity.SlalomEasy.Sound;
using Activity.SlalomNew;
using General;
using General.Attributes;
using UnityEngine;
using General.UnityUtilities;

namespace Activity.SlalomEasy
{
	public class PlayerControl : ValvotixMonoBehaviour
	{
		[FindInScene]
		private SlalomEasyGameControl _gameControl;

		[FindInScene]
		private SlalomEasyInput _input;

		[FindInScene]
		private SplineFollower _splineFollower;

		[FindInScene]
		private PlayerCollisionManager _collisionManager;

		[GetComponent(Mode = GetComponentMode.IncludeChildren)]
		private PlayerGroundingMeshRotator _playerMeshRotator;

		[GetComponent]
		private PlayerSoundManager _soundManager;

		[SerializeField]
		private FollowSplineTarget _followTarget;
		
		[SerializeField]
		private Grounder _playerGrounder;

		[SerializeField]
		private LateralMover _playerLateralMover;

		[SerializeField]
		private Grounder _cameraGrounder;

		[SerializeField]
		private LateralMover _cameraLateralMover;
		
		/// <summary>
		/// Lateral position as a fraction of the movement factor: a local x of 1.875 gives 0.5.
		/// </summary>
		private float PlayerXPositionRatio => _playerLateralMover.transform.localPosition.x / PlayerHorizontalMovementFactor;

		private const float PlayerHorizontalMovementFactor = 3.75f;

		[SerializeField]
		private PlayerAnimator _playerAnimator;

		[FindInScene]
		private CarvingSoundControl _carvingSound;

		[FindInScene]
		private RewardSoundControl _rewardSound;

		[SerializeField]
		private CameraShakeController _cameraShake;

		protected override void Awake()
		{
			base.Awake();

			_collisionManager.OnCollidedWithObstacle += OnPlayerHitObstacle;
			_collisionManager.OnCollidedWithReward += OnPlayerSucceed;
		}

		private void Update()
		{
			// The follow target moves every frame, even while control input is refused.
			_followTarget.UpdateFollowPosition();

			if (!_gameControl.CanAcceptControlInput) return;

			float weightShiftRatio = _input.GetWeightShiftRatio();
			// Move the player laterally
			_playerLateralMover.UpdateLateralPosition(weightShiftRatio, PlayerHorizontalMovementFactor);
			_playerGrounder.Ground(SlalomEasyGameControl.GroundLayer);

			// Change the camera's x position to follow the player less than normal (so it's not so crazy)
			_cameraLateralMover.UpdateLateralPosition(weightShiftRatio, playerMovementFactor: 1.25f);
			_cameraGrounder.Ground(SlalomEasyGameControl.GroundLayer);

			// Unlike the slalom tech demo, we keep the position grounding within this class rather than the player model
			_playerMeshRotator.UpdateModelRotation(SlalomEasyGameControl.GroundLayer, true);

			// Set the animation of the avatar animator to lean with the player
			_playerAnimator.UpdateAnimation(_playerLateralMover.transform.localPosition.x, _input.GetCurrentSquatAmount());
			
			_carvingSound.UpdateCarveSound(_playerLateralMover.transform.localPosition.x, PlayerHorizontalMovementFactor);
		}

		private void OnPlayerHitObstacle()
		{
			_splineFollower.HalveSpeed();
			_cameraShake.ShakeCamera(1f);
			_soundManager.PlayHitSound(PlayerXPositionRatio);
		}
		
		private void OnPlayerSucceed()
		{
			_rewardSound.PlaySuccess(PlayerXPositionRatio);
		}

		public void Reset()
		{
			// ResetPlayer waits one frame before it resets the follow target and grounds the
			// player again.
			StartCoroutine(ResetPlayer());
		}

		private IEnumerator ResetPlayer()
		{
			yield return null;

			_followTarget.Reset();

			_playerGrounder.Ground(SlalomEasyGameControl.GroundLayer);
			_playerMeshRotator.UpdateModelRotation(SlalomEasyGameControl.GroundLayer, false);
		}
	}
}
