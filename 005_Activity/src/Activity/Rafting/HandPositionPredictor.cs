/*
 * Draws a guide from each of the player's hands toward the current collectible, and decides which
 * hand is within range of each spawned item. It follows
 * CollectibleObjectManager.OnCurrentItemChanged to move onto the target spawner's spline. It finds
 * the two AvatarHand components under the player when the avatar spawns. On each late update, hand
 * positions are taken relative to the player and copied into each predictor's ring. A three-point
 * spline through a midpoint joins hand and ring, and the positions are compared with item
 * positions. HandPredictorObject draws the guides and times how long each hand stays highlighted.
 */
using System.Linq;

using Activity.Rafting.Interactable;

using General;
using General.Attributes;
using General.Avatars;
using General.Globals;

using GlobalBehaviours;

using UnityEngine;

namespace Activity.Rafting
{
	public class HandPositionPredictor : ValvotixMonoBehaviour
	{
		[FindInScene] private PlayerAvatarManager        _avatarManager;
		[FindInScene] private CollectibleObjectManager   _collectibleObjectManager;
		[FindInScene] private PlayerMover                _playerRoot;
		[SerializeField] private        HandPredictorObject                _leftHandPredictor;
		[SerializeField] private        HandPredictorObject                _rightHandPredictor;
		[SerializeField] private        Transform                          _midPoint;

		private AvatarHand _leftHand;
		private AvatarHand _rightHand;

		private const float MeshAlpha         = 0.2f;
		private const float MinLineLength     = 1f;

		private RaftingCollectibleSpawner _currentTarget;

		private bool _prepared;

		/// <summary>
		/// A hand highlighted last frame gets its range widened by 0.3 to 1.3, rising with its
		/// predictor's StickinessRatio. Mathf.Lerp clamps, so the bonus stops at 1.3 after a second
		/// of highlight.
		/// </summary>
		private const float MinBonusStickyDist = 0.3f;
		private const float MaxBonusStickyDist = 1.3f;
		private const float OppositeHandBonusDist = 0.5f;

		/// <summary>
		/// Last frame's highlight results, which feed the sticky bonus before being reset.
		/// </summary>
		private bool _leftHighlighted;
		private bool _rightHighlighted;

		protected override void Awake()
		{
			base.Awake();

			// Prepare runs on each avatar spawn and MoveToTargetCollectible on each change of
			// current item.
			_avatarManager.OnAvatarSpawned += Prepare;
			_collectibleObjectManager.OnCurrentItemChanged += MoveToTargetCollectible;
		}

		protected override void Start()
		{
			base.Start();

			// Hides both guides until a target is chosen.
			SetPredictorVisible(Side.None);
		}

		private void SetPredictorVisible(Side   visibleSide)
		{
			bool leftVisible = visibleSide == Side.Left || visibleSide == Side.Both;
			bool rightVisible = visibleSide == Side.Right || visibleSide == Side.Both;

			_leftHandPredictor.SetVisible(leftVisible);
			_rightHandPredictor.SetVisible(rightVisible);
		}

		private void Prepare()
		{
			// Hands are looked up only on the first avatar spawn. A side with no matching hand
			// leaves its field null.
			if (_prepared)
				return;

			var components = _playerRoot.GetComponentsInChildren<AvatarHand>();

			_leftHand = components.FirstOrDefault(h => h.Side == Side.Left);
			_rightHand = components.FirstOrDefault(h => h.Side == Side.Right);

			_prepared = true;
		}

		/// <summary>
		/// LateUpdate runs after every Update of the frame.
		/// </summary>
		private void LateUpdate()
		{
			UpdateForCurrentTarget();
		}

		public void MoveToTargetCollectible(RaftingCollectibleSpawner targetSpawner)
		{
			_currentTarget = targetSpawner;

			// Snaps to the point on the spawner's spline nearest the spawner and takes its
			// rotation.
			transform.position = targetSpawner.Spline.GetNearestPoint(targetSpawner.transform.position, Space.World);
			transform.rotation = targetSpawner.transform.rotation;

			Side visibleSide;

			// One-sided play shows that side. Otherwise both guides show for more than one spawn
			// info, for a DoubleCollectible, or for a HangingItemSpawner, and else the single
			// item's side. The type checks match exact types only, and items[0] needs a non-empty
			// list.
			var playingSide = Global.UserSettings.PlayingSide;
			if (playingSide.IsLeftOrRight())
				visibleSide = playingSide;
			else
			{
				var items = _currentTarget.SpawnInfo;
				if (items.Count > 1)
					visibleSide = Side.Both;
				else
				{
					//Has spawn info, check type of spawner
					if (items[0].GetType() == typeof(DoubleCollectible))
						visibleSide = Side.Both;
					else if (_currentTarget.GetType() == typeof(HangingItemSpawner))
						visibleSide = Side.Both;
					else
						visibleSide = items[0].Side;
				}
			}

			SetPredictorVisible(visibleSide);
			// Refreshes right away instead of waiting for the next late update.
			UpdateForCurrentTarget();
		}

		private void UpdateForCurrentTarget()
		{
			if (!_prepared)
				return;
			
			if (_currentTarget == null)
				return;
			
			UpdateTargetPositions(out var leftRelativePos, out var rightRelativePos);
			UpdatePrediction(leftRelativePos, rightRelativePos);
		}

		private void UpdateTargetPositions(out Vector3 leftHandRelative, out Vector3 rightHandRelative)
		{
			var leftHandPos = _leftHand.transform.position;
			var leftHandPlayerRelative = _playerRoot.transform.InverseTransformPoint(leftHandPos);
			var rightHandPos = _rightHand.transform.position;
			var rightHandPlayerRelative = _playerRoot.transform.InverseTransformPoint(rightHandPos);
			// Dropping z keeps rings and midpoint offsets in the target's plane. _midPoint maps
			// the same offsets into its own frame.
			leftHandPlayerRelative.z = 0;
			rightHandPlayerRelative.z = 0;

			PlaceMidPoint();
			var leftMidPointPos = _midPoint.TransformPoint(leftHandPlayerRelative);

			var rightMidPointPos = _midPoint.TransformPoint(rightHandPlayerRelative);
			_leftHandPredictor.SetRingLocalPosition(leftHandPlayerRelative);
			_rightHandPredictor.SetRingLocalPosition(rightHandPlayerRelative);

			var leftRingPos = _leftHandPredictor.RingPos;
			var rightRingPos = _rightHandPredictor.RingPos;
			
			// The line is turned off when a hand is within 1 unit of its ring.
			_leftHandPredictor.SetGeneratorActive(IsLongEnoughForLine(leftHandPos, leftRingPos));
			_rightHandPredictor.SetGeneratorActive(IsLongEnoughForLine(rightHandPos, rightRingPos));
			_leftHandPredictor.SetSplineHandPositions(leftHandPos, leftMidPointPos, leftRingPos);
			_rightHandPredictor.SetSplineHandPositions(rightHandPos, rightMidPointPos, rightRingPos);

			leftHandRelative = leftHandPlayerRelative;
			rightHandRelative = rightHandPlayerRelative;
		}

		private void PlaceMidPoint()
		{
			// Halfway between this object and the player, snapped to the nearer of the two splines
			// when they differ.
			Vector3 midPoint = (transform.position + _playerRoot.transform.position) / 2;

			if (_currentTarget.Spline == _playerRoot.CurrentSpline)
				_midPoint.transform.position = _currentTarget.Spline.GetNearestPoint(midPoint, Space.World);
			else
			{
				var pos1 = _currentTarget.Spline.GetNearestPoint(midPoint, Space.World);
				var pos2 = _playerRoot.CurrentSpline.GetNearestPoint(midPoint, Space.World);

				var dist1= Vector3.Distance(pos1, midPoint);
				var dist2 = Vector3.Distance(pos2, midPoint);
				_midPoint.transform.position = dist1 < dist2 ? pos1 : pos2;
			}

			// Yaw halfway between the player's and the target's facing, e.g. player yaw 0 and
			// target turned 20° give 10°.
			float angleOfBoat = Vector3.SignedAngle(_playerRoot.transform.forward, _currentTarget.transform.forward, Vector3.up);
			_midPoint.transform.eulerAngles = new Vector3(0, _playerRoot.transform.eulerAngles.y + angleOfBoat / 2, 0);
		}
		
		private void UpdatePrediction(Vector3 leftRelativePos, Vector3 rightRelativePos)
		{
			var spawnedItems = _currentTarget.SpawnedItems;

			// Computed from last frame's flags before they are reset.
			float bonusStickyLeft = _leftHighlighted ? Mathf.Lerp(MinBonusStickyDist, MaxBonusStickyDist, _leftHandPredictor.StickinessRatio) : 0f;
			float bonusStickyRight = _rightHighlighted ? Mathf.Lerp(MinBonusStickyDist, MaxBonusStickyDist, _rightHandPredictor.StickinessRatio) : 0f;

			_leftHighlighted = false;
			_rightHighlighted = false;
			
			int numInTarget = 0;

			foreach (var item in spawnedItems.Where(c => c != null))
			{
				numInTarget++;
				
				bool confirmLeft = false, confirmRight = false;
				// For two-hand items, adds 0.5 to the right hand's range when the item's local x
				// is positive, and to the left's otherwise. Additions build up over Both items
				// within this loop.
				if (item.HandSide == Side.Both)
				{
					if (item.LocalRefPosition.x > 0)
						bonusStickyRight += OppositeHandBonusDist;
					else
						bonusStickyLeft += OppositeHandBonusDist;
				}

				var itemPos = item.LocalRefPosition;
				// Vector2.Distance drops z, so only x and y are compared.
				var leftDist = Vector2.Distance(itemPos, leftRelativePos);

				// Each hand highlights only the first item in range. E.g. InRangeDistance 0.4 with
				// ratio 0.5 from last frame gives 0.4 + 0.8 = 1.2.
				if (!_leftHighlighted && leftDist < item.InRangeDistance + bonusStickyLeft)
				{
					_leftHighlighted = true;
					confirmLeft = true;
					// Called at most once per hand per frame, so the stick timer grows by one
					// deltaTime each frame.
					_leftHandPredictor.UpdateHighlightState(_leftHighlighted);
				}

				var rightDist = Vector2.Distance(itemPos, rightRelativePos);
				if (!_rightHighlighted && rightDist < item.InRangeDistance + bonusStickyRight)
				{
					_rightHighlighted = true;
					confirmRight = true;
					_rightHandPredictor.UpdateHighlightState(_rightHighlighted);
				}

				item.UpdateHands(confirmLeft, confirmRight);
			}

			// Clears colour and stick timer for a hand that matched nothing.
			if (!_leftHighlighted)
				_leftHandPredictor.UpdateHighlightState(false);
			if (!_rightHighlighted)
				_rightHandPredictor.UpdateHighlightState(false);

			// Hides the guides once the spawner has spawned and no non-null item remains.
			if (_currentTarget.HasDoneSpawn && numInTarget == 0)
				SetPredictorVisible(Side.None);
		}

		private bool IsLongEnoughForLine(Vector3 startPos, Vector3 endPos)
		{
			return Vector3.Distance(startPos, endPos) > MinLineLength;
		}
	}
}
