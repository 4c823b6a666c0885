/*
 * Turns trigger contacts and swept raycasts into game results for the player. On trigger entry the
 * code checks in order for a hittable obstacle, a squat obstacle and a reward, and the touching
 * flags stop an obstacle and a reward from both counting while the player overlaps both. A hit or
 * a failed squat starts a two second invulnerability window, counted down in Update. LateUpdate
 * casts a ray along the frame's movement to catch rewards and squat obstacles that the triggers
 * skipped, and results go to RoundController, the star popups and the two public events.
 */
using System;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
	public class PlayerCollisionManager : ValvotixMonoBehaviour
	{
		[FindInScene]
		private SlalomEasyInput _input;

		[FindInScene]
		private RoundController _roundController;

		[FindInScene]
		private StarPopupManager _starPopupManager;

		[SerializeField]
		private Transform _playerRefPoint;

		public Action OnCollidedWithObstacle;
		public Action OnCollidedWithReward;

		/// <summary>
		/// Set on entering and cleared on leaving; an obstacle is ignored while a reward is
		/// touched, and a reward while an obstacle is touched.
		/// </summary>
		private bool _touchingObstacle;
		private bool _touchingReward;

		private const float InvulnTime = 2f;
		private bool _isInvuln;
		private float _invulnTimer;

		private Vector3? _positionLastFrame = null;

		private void Update()
		{
			CheckInvulnerability();
		}

		private void LateUpdate()
		{
			CheckForMissedCollisions();
		}

		private void CheckInvulnerability()
		{
			if (!_isInvuln) return;
			
			// Counts up only while invulnerable, and returns to zero once 2 seconds are reached.
			_invulnTimer += Time.deltaTime;
			if (_invulnTimer < InvulnTime) return;

			_isInvuln = false;
			_invulnTimer = 0f;
		}

		private void OnTriggerEnter(Collider coll)
		{
			Obstacle obstacleComponent = coll.GetComponentInParent<Obstacle>();
			if (obstacleComponent != null && !_touchingReward)
			{
				HitObstacle(obstacleComponent);
				return;
			}

			SquatObstacle sObs = coll.GetComponent<SquatObstacle>();
			if (sObs != null)
			{
				ProcessSquatObstacle(sObs);
				return;
			}

			Reward reward = coll.GetComponentInParent<Reward>();
			if (reward != null && !_touchingObstacle)
			{
				_touchingReward = true;
				CheckReward(reward);
			}
		}

		private void HitObstacle(Obstacle obstacle)
		{
			_touchingObstacle = true;
			// The touching flag is set even when the hit is ignored, so a reward reached while
			// still inside this obstacle is skipped.
			if (!obstacle.CanBeHit) return;
			if (_isInvuln) return;

			_isInvuln = true;

			OnCollidedWithObstacle?.Invoke();
			
			obstacle.DisableHit();
			obstacle.ReportObstacleHit();
		}

		private void ProcessSquatObstacle(SquatObstacle sObs)
		{
			if (!sObs.CanScore) return;
			
			CheckSquatObstacleSuccess(sObs);
			_input.SquatInput.NotifySquatObstacleEncountered();
		}

		private void CheckSquatObstacleSuccess(SquatObstacle obstacle)
		{
			// Squatting on contact is a success with three stars at offsets 0, 0.25 and -0.25;
			// otherwise it is a failure, but while invulnerable the method returns before the
			// instructions are hidden and squat input is unlocked.
			if (_input.IsSquatting)
			{
				OnCollidedWithReward?.Invoke();
				_roundController.ReportSquatResult(success: true);
				_starPopupManager.CreateStarPopup(0f);
				_starPopupManager.CreateStarPopup(0.25f);
				_starPopupManager.CreateStarPopup(-0.25f);
				obstacle.ReportObstacleSucceeded();
			}
			else
			{
				if (_isInvuln) return;

				_isInvuln = true;
				
				OnCollidedWithObstacle?.Invoke();
				_roundController.ReportSquatResult(success: false);
				obstacle.ReportObstacleFailed();
			}

			obstacle.SetInstructionsVisible(visible: false);

			_input.SetSquatLocked(false);
		}

		private void CheckReward(Reward reward)
		{
			// HasBeenCollected keeps the trigger and raycast paths from scoring the same reward
			// twice.
			if (reward.HasBeenCollected) return;

			OnCollidedWithReward?.Invoke();
			reward.ReportRewardCollected();
			_roundController.ReportWeightShiftResult(success: true);
		}

		private void OnTriggerExit(Collider coll)
		{
			if (coll.GetComponentInParent<Obstacle>())
			{
				_touchingObstacle = false;
				return;
			}
			if(coll.GetComponentInParent<Reward>())
			{
				_touchingReward = false;
				return;
			}
		}

		private void CheckForMissedCollisions()
		{
			if (_positionLastFrame != null)
			{
				// The ray runs from last frame's reference point over exactly the distance moved,
				// on all layers and including triggers; at most 5 hits are read, and only the
				// first reward or squat obstacle is handled.
				Vector3 travelVector = _playerRefPoint.position - _positionLastFrame.Value;
				Ray checkRay = new Ray(_positionLastFrame.Value, travelVector.normalized);
				LayerMask rewardMask = ~0;
				RaycastHit[] hits = new RaycastHit[5];

				int numHits = Physics.RaycastNonAlloc(checkRay, hits, travelVector.magnitude, rewardMask, QueryTriggerInteraction.Collide);
				for (int i = 0; i < numHits; i++)
				{
					RaycastHit hit = hits[i];

					// Only the hit's own transform is searched, not its parents as in
					// OnTriggerEnter.
					Reward reward = hit.transform.GetComponent<Reward>();
					if (reward != null && !_touchingObstacle)
					{
						CheckReward(reward);
						break;
					}

					SquatObstacle sObs = hit.transform.GetComponent<SquatObstacle>();
					if (sObs != null)
					{
						ProcessSquatObstacle(sObs);
						break;
					}
				}
			}

			// Stored after the check, so the first frame only records a starting point.
			_positionLastFrame = _playerRefPoint.position;
		}
		
		
	}
}
