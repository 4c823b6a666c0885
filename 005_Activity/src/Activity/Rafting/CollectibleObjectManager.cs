/*
 * Picks collectible prefabs and spawn patterns, turns arc or ratio positions into offsets around
 * the player, and tracks which spawner along the route comes next. Pattern queues come from the
 * one-hand or two-hand list, depending on the playing side. CheckForUpdateItems drives the
 * tracking: it calls CheckForCurrentItem to advance _upcomingSpawner, makes that spawner spawn its
 * items once, and then asks spawners to activate from the player's time to reach them. When the
 * player passes a spawner, it is marked passed. In low-ROM mode its unscored items are reported as
 * failures to the ROM manager. The next unpassed spawner then becomes current and
 * OnCurrentItemChanged fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Activity.Rafting.Interactable;

using FluffyUnderware.Curvy;

using General;
using General.Attributes;
using General.Debugging;
using General.Globals;

using UnityEngine;

namespace Activity.Rafting
{
	/// <summary>
	/// Responsible for spawning of all objects.
	/// </summary>
	/// <inheritdoc />
	public class CollectibleObjectManager : ValvotixMonoBehaviour
	{
		/// <summary>
		/// The spawning height of pickups above the player.
		/// </summary>
		public static float MinOverheadSpawnHeight => DebugUtils.LowRomEnabled ? LowRomMinOverheadSpawnHeight : RegularMinOverheadSpawnHeight;

		/// <summary>
		/// Top of the overhead height range. The Y helpers lerp from MinOverheadSpawnHeight to this
		/// by the ROM modifier, e.g. in regular mode a modifier of 0.5 gives 6.3 + 0.5 * 0.7 =
		/// 6.65.
		/// </summary>
		public const  float MaxOverheadSpawnHeight = 7f;

		public float ReactionTime { get; private set; }
		[FindInScene] private RaftingActivityController _gameController;

		/// <summary>
		/// The horizontal spawning distance of pickups, measured from the player.
		/// </summary>
		public static float MinXSpawnDist => DebugUtils.LowRomEnabled ? LowRomMinXSpawnDist : RegularMinXSpawnDist;

		/// <summary>
		/// Full horizontal reach. In regular mode a modifier of 0.5 gives lerp(3.8, 4.2) = 4.0,
		/// which the x ratio then scales.
		/// </summary>
		public const  float MaxXSpawnDist      = 4.2f;

		[FindInScene] private PlayerMover _player;

		/// <summary>
		/// Scales the whole legacy position vector of TwoHand items, height included, pulling it
		/// 20% toward the origin.
		/// </summary>
		public const float TwoHandModifier = 0.8f;

		/// <summary>
		/// Used by IsArmRaise, which counts x ratios with a magnitude of at most 0.65 as an arm
		/// raise.
		/// </summary>
		private const  float ArmRaiseCutoff      = 0.65f;
		public const  float DistBetweenCollectibles = 20f;

		[SerializeField] private List<SpawnableItemPattern> _patternsTwoHand = new List<SpawnableItemPattern>();

		[SerializeField] private List<SpawnableItemPattern> _patternsOneHand = new List<SpawnableItemPattern>();

		/// <summary>
		/// Stays at 1, so legacy positions use full reach, until SetConfigs receives a non-negative
		/// value outside low-ROM mode.
		/// </summary>
		private float _rangeOfMotionModifier = 1f;

		public bool HasROMModifier { get; private set; }

		[SerializeField] private CollectibleItem _standardItem;
		[SerializeField] private CollectibleItem _timedItem;
		[SerializeField] private CollectibleItem _sideTwoHandItem;
		[SerializeField] private CollectibleItem _hangingItem;
		[SerializeField] private CollectibleItem _hangingTwoHandItem;
		[SerializeField] private AnimationCurve _spawnHeightCurve = new AnimationCurve();

		/// <summary>
		/// Starts with an empty handler, so Invoke never needs a null check.
		/// </summary>
		public event Action<RaftingCollectibleSpawner> OnCurrentItemChanged = item => { };

		/// <summary>
		/// The order of this list decides the order in which spawners become current, because
		/// CheckForCurrentItem takes the first non-null entry that has not been passed.
		/// </summary>
		private List<RaftingCollectibleSpawner> _currentCollectibles = new List<RaftingCollectibleSpawner>();

		private bool _isFirstPattern = true;

		/// <summary>
		/// Outside low-ROM mode, the upcoming spawner and the next entries up to three in total get
		/// activation checks each update.
		/// </summary>
		private const        int   LegacyNumUpdatedItems = 3;
		/// <summary>
		/// Scoring starts 0.4 world units before the spawner. Dividing by the spline length turns
		/// this into relative progress, e.g. 0.4 / 40 = 0.01 on a 40-unit spline.
		/// </summary>
		private const        float CheckDistance = .4f;
		private              RaftingCollectibleSpawner _upcomingSpawner;
		/// <summary>
		/// A spawner counts as missed once the player is this far past it.
		/// </summary>
		private const        float ObjectRemovalBuffer = 0.1f;
		
		// Constants
		private const float LowRomMinXSpawnDist = 3.25f;
		private const float RegularMinXSpawnDist = 3.8f;
		private const float LowRomMinOverheadSpawnHeight = 5.5f;
		private const float RegularMinOverheadSpawnHeight = 6.3f;
		public static float SideSpawnHeight =>
			DebugUtils.LowRomEnabled ? 3f : 3.6f;

		/// <summary>
		/// Double shares the standard prefab. Any type not listed throws.
		/// </summary>
		public CollectibleItem GetSideItemToSpawn(CollectibleObjectType type)
		{
			switch (type)
			{
				case CollectibleObjectType.Standard:
				case CollectibleObjectType.Double:
					return _standardItem;

				case CollectibleObjectType.Timed:
					return _timedItem;

				case CollectibleObjectType.TwoHand:
					return _sideTwoHandItem;
				
				default:
					throw new NotImplementedException($"No spawnable items for type: {type}");
			}
		}

		/// <summary>
		/// Every type other than TwoHand gets the one-hand hanging prefab.
		/// </summary>
		public CollectibleItem GetHangingItem(CollectibleObjectType type)
		{
			if (type == CollectibleObjectType.TwoHand)
				return _hangingTwoHandItem;

			return _hangingItem;
		}

		/// <summary>
		/// A Left or Right playing side draws from the one-hand list, and any other side from the
		/// two-hand list. The chosen list must not be empty, or the indexing throws.
		/// </summary>
		public Queue<ItemInfo> GetPatternQueue()
		{
			Side playingSide = GlobalBehaviours.Global.UserSettings.PlayingSide;

			List<SpawnableItemPattern> toSpawnFrom = SideHelper.IsLeftOrRight(playingSide)
				                                         ? _patternsOneHand
				                                         : _patternsTwoHand;

			//Sometimes they get a standard first pattern where it's rapid fire, makes it easier.
			if (_isFirstPattern)
			{
				// The flag is cleared before returning, so only the first call on this instance
				// takes index 0. Later calls pick any index, because Random.Range's int upper
				// bound is exclusive.
				_isFirstPattern = false;
				return TransformPatternQueue(toSpawnFrom[0].PatternQueue, playingSide);
			}

			return TransformPatternQueue(toSpawnFrom[UnityEngine.Random.Range(0, toSpawnFrom.Count)].PatternQueue, playingSide);
		}

		private Queue<ItemInfo> TransformPatternQueue(Queue<ItemInfo> queue, Side playingSide)
		{
			//If it's both sides, no transformation
			if (!SideHelper.IsLeftOrRight(playingSide))
				return queue;

			// For one-sided play, builds a new queue that leaves out TwoHand and Double entries
			// and converts the rest with ToOneHanded for that side.
			return new Queue<ItemInfo>(queue.Where(itemInfo => itemInfo.Type != CollectibleObjectType.TwoHand && itemInfo.Type != CollectibleObjectType.Double).Select(itemInfo => itemInfo.ToOneHanded(playingSide)));
		}

		public void SetConfigs(float reactionTime, float romModifier = -1)
		{
			ReactionTime = reactionTime;

			// Low-ROM mode or a negative modifier (the default -1) leaves the stored modifier and
			// HasROMModifier unchanged.
			if (!DebugUtils.LowRomEnabled && romModifier >= 0)
			{
				_rangeOfMotionModifier = romModifier;
				HasROMModifier = true;
			}
		}

		private float GetInteractableItemXPos(float xRatio, float romModifier)
		{
			float maxPosition = Mathf.Lerp(MinXSpawnDist, MaxXSpawnDist, romModifier);

			// Low-ROM mode inverts the ratio, so ratio 0 gets full reach. With modifier 1 and
			// xRatio 0.2, regular mode gives 4.2 * 0.2 = 0.84 and low-ROM mode gives 4.2 * 0.8 =
			// 3.36.
			if (!DebugUtils.LowRomEnabled)
				return maxPosition * xRatio;

			return maxPosition * (1f - xRatio);
		}

		private float GetInteractableItemYPos(float yRatio, float romModifier)
		{
			float maxPosition = Mathf.Lerp(MinOverheadSpawnHeight, MaxOverheadSpawnHeight, romModifier);
			// yRatio 0 gives the side height (3.6, or 3 in low-ROM mode), and yRatio 1 gives the
			// ROM-scaled overhead height.
			return Mathf.Lerp(SideSpawnHeight, maxPosition, yRatio);
		}

		private float GetInteractableItemYPosLegacy(float xRatio, float romModifier)
		{
			float maxPosition = Mathf.Lerp(MinOverheadSpawnHeight, MaxOverheadSpawnHeight, romModifier);
			// The curve is sampled at 1 - |xRatio|, so ratio 0 reads the curve at 1 and ratio ±1
			// reads it at 0.
			return Mathf.Lerp(SideSpawnHeight, maxPosition, _spawnHeightCurve.Evaluate(1f - Mathf.Abs(xRatio)));
		}

		public Vector2 GetPositionForItemType(float   arcPosition,
		                                      Side    side)
		{
			float maxArcPos = _gameController.RomManager.GetMaxArcPosForSide(side);
			// Arc positions are clamped to [0, the side's maximum]. Values above 1 fold onto the
			// other side, e.g. 1.3 on Left becomes 0.7 on Right. Height comes from the curve,
			// reach from the ROM manager's target distance for that arc point, and x is negated
			// for Left.
			float clampedPos = Mathf.Clamp(arcPosition, 0, maxArcPos);

			if (clampedPos > 1.0f)
			{
				clampedPos = 2.0f - clampedPos;
				if (side == Side.Left)
					side = Side.Right;
				else if (side == Side.Right)
					side = Side.Left;
			}
			
			float yRatio = _spawnHeightCurve.Evaluate(clampedPos);
			var romModifier = _gameController.RomManager.GetTargetDistanceForArcPoint(side, clampedPos);

			float xPos = GetInteractableItemXPos(clampedPos, romModifier);
			if (side == Side.Left)
				xPos *= -1f;

			float yPos = GetInteractableItemYPos(yRatio, romModifier);
			return new Vector2(xPos, yPos);
		}
		

		/// <summary>
		/// Legacy overload that uses the stored modifier. position acts as a signed x ratio, and
		/// the height uses only its magnitude.
		/// </summary>
		public Vector3 GetPositionForItemType(CollectibleObjectType type, float position)
		{
			float xPos = GetInteractableItemXPos(position, _rangeOfMotionModifier);
			float yPos = GetInteractableItemYPosLegacy(position, _rangeOfMotionModifier);

			var pos = new Vector3(xPos, yPos, 0);

			if (type != CollectibleObjectType.TwoHand)
				return pos;

			return pos * TwoHandModifier;
		}

		public void AddNewSpawnersToList(List<RaftingCollectibleSpawner> items)
		{
			// Entries that compare equal to null are pruned before the new spawners are appended.
			_currentCollectibles = _currentCollectibles.Where(i => i != null).ToList();

			_currentCollectibles.AddRange(items);
		}

		public void CheckForUpdateItems()
		{
			CheckForCurrentItem();

			//This should be true once the player is outside of the range of all collectibles.
			if (_upcomingSpawner == null)
				return;

			// Spawning happens once per spawner. In low-ROM mode the spawner also receives this
			// manager.
			if (!_upcomingSpawner.HasSpawnedItems)
			{
				if (DebugUtils.LowRomEnabled)
					_upcomingSpawner.SpawnCollectibles(this);
				else
					_upcomingSpawner.SpawnCollectibles();
			}

			// In low-ROM mode only the upcoming spawner gets an activation check, fed with the
			// player's time to reach its spline position.
			if (DebugUtils.LowRomEnabled)
			{
				CurvySpline spline = _upcomingSpawner.Spline;
				float relativeSplinePos = _upcomingSpawner.RelativeSplinePos;
				
				_upcomingSpawner.CheckForActivate(_player.GetTimeUntilPointReached(spline, relativeSplinePos));
			}
			else
			{
				int numUpdatedItems = LegacyNumUpdatedItems;
				bool startCountingToInvalidate = false;

				// Skips entries before the upcoming spawner, then checks it and the entries after
				// it until three have been checked. Null entries are skipped without counting
				// toward the three.
				for (int i = 0; i < _currentCollectibles.Count; i++)
				{
					if (startCountingToInvalidate && numUpdatedItems <= 0)
						break;

					if (_currentCollectibles[i] == null)
						continue;

					if (_currentCollectibles[i] == _upcomingSpawner)
						startCountingToInvalidate = true;

					if (startCountingToInvalidate)
					{
						CurvySpline spline = _currentCollectibles[i].Spline;
						float       relativeSplinePos = _currentCollectibles[i].RelativeSplinePos;
						
						_currentCollectibles[i].CheckForActivate(_player.GetTimeUntilPointReached(spline, relativeSplinePos));
						
						numUpdatedItems--;
					}
				}
			}
		}

		private void CheckForCurrentItem()
		{
			if (_upcomingSpawner != null)
			{
				// On the same spline, positions are compared as relative progress. ScoreValidItems
				// then runs on every call while the player is inside the check window. On a
				// different spline, world z decides the miss instead.
				if (_upcomingSpawner.Spline == _player.CurrentSpline)
				{
					if (_player.CurrentSplineProgress + CheckDistance / _player.CurrentSpline.Length > _upcomingSpawner.RelativeSplinePos)
					{
						if (DebugUtils.LowRomEnabled)
							_upcomingSpawner.ScoreValidItems(_gameController.RomManager);
						else
							_upcomingSpawner.ScoreValidItems();
					}

					// E.g. on a 20-unit spline, a spawner at 0.5 is missed once progress exceeds
					// 0.505.
					if (_player.CurrentSplineProgress > _upcomingSpawner.RelativeSplinePos + ObjectRemovalBuffer / _player.CurrentSpline.Length)
						ReportCurrentItemMissed();
				}
				else if (_upcomingSpawner.transform.position.z < _player.transform.position.z + ObjectRemovalBuffer)
					ReportCurrentItemMissed();
			}

			// Runs in the same call after a miss, so the next spawner is chosen without waiting a
			// frame. If none is left, the field stays null and CheckForUpdateItems returns.
			if (_upcomingSpawner == null)
			{
				_upcomingSpawner = _currentCollectibles.FirstOrDefault(i => i != null && !i.HasBeenPassed);

				if (_upcomingSpawner != null)
				{
					// SetAsCurrentItem is called only outside low-ROM mode, but the event fires in
					// both modes.
					if (!DebugUtils.LowRomEnabled)
						_upcomingSpawner.SetAsCurrentItem();

					OnCurrentItemChanged.Invoke(_upcomingSpawner);
				}
			}
		}

		private void ReportCurrentItemMissed()
		{
			if (_upcomingSpawner == null)
				return;

			// Marking the spawner passed keeps FirstOrDefault from choosing it again.
			_upcomingSpawner.OnSpawnerPassed();

			if (DebugUtils.LowRomEnabled)
			{
				foreach (CollectibleItem item in _upcomingSpawner.SpawnedItems.Where(s => !s.HasBeenScored))
				{
					// A Both-side item that was never scored counts as a failure for each side.
					if (item.Side == Side.Both)
					{
						_gameController.RomManager.ReportResult(false, item.ArcPos, Side.Left);
						_gameController.RomManager.ReportResult(false, item.ArcPos, Side.Right);
					}
					else
						_gameController.RomManager.ReportResult(false, item.ArcPos, item.Side);
				}
			}

			_upcomingSpawner = null;
		}

		/// <summary>
		/// E.g. -0.5 returns true and 0.8 returns false.
		/// </summary>
		public static bool IsArmRaise(float xRatio) { return Mathf.Abs(xRatio) <= ArmRaiseCutoff; }

		private Vector2 GetSpawnPositionForArcPosition(float arcPosition,
		                                               Side  side)
		{
			return Vector2.zero;
		}
	}
}
