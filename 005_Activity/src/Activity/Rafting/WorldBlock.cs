/*
 * Fills one river section with collectibles along its navigation spline. Start first moves the
 * spline root to the origin without moving its points. Item creation runs once as a coroutine,
 * started from Start in LowRomEnabled or ROM-modifier mode and otherwise from the controller's
 * LoadRoundParameters. The coroutine enables the generator for the playing side and prepares
 * hanging spawners, then side spawners fed from pattern queues. It skips spawners past the time
 * cutoff or too close to the player or a hanging spawner, and hands the prepared spawners, sorted
 * by spline position, to the object manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Activity.Rafting.Interactable;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using General;
using General.Attributes;
using General.Debugging;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;

namespace Activity.Rafting
{
    public class WorldBlock : ValvotixMonoBehaviour
    {
        [FindInScene]
        private RaftingActivityController _gameControl = null!;

        [FindInScene]
        private CollectibleObjectManager _objectManager = null!;

        [FindInScene]
        private PlayerMover _player = null!;

        [SerializeField]
        private CurvySpline _navSpline = null!;
        public CurvySpline NavSpline => _navSpline;

        [SerializeField]
        private RaftingEnvironment _environment;
        public RaftingEnvironment Environment => _environment;

        /// <summary>
        /// Becomes true only after the coroutine has passed its spawners to the object manager.
        /// </summary>
        public bool HasFinishedCreatingItems { get; private set; }

        [SerializeField]
        private CurvyGenerator _generators2Hand = null!;

        [SerializeField]
        private CurvyGenerator _generators1Hand = null!;

        public CurvySplineSegment GetSplineFirstPoint()
        {
            return _navSpline.ControlPointsList[0];
        }
        
        public CurvySplineSegment GetSplineLastPoint()
        {
            return _navSpline.ControlPointsList[_navSpline.ControlPointCount - 1];
        }

        protected override void Start()
        {
            base.Start();

            AdjustSplineWorldSpace();

            // The controller's LoadRoundParameters returns before asking blocks for items when
            // LowRomEnabled is set, so in that case blocks start creation here.
            if (DebugUtils.LowRomEnabled || _objectManager.HasROMModifier) // Another hack to let low rom generate before round starts
            {
                CreateItemsAlongSpline();
            }
        }

        /// <summary>
        /// Prevents the catmull rom spline from calculating offsets when positioning it in a none zero coordinate (needed for positioning in side it)
        /// </summary>
        private void AdjustSplineWorldSpace()
        {
            // The points' world positions are saved in list order and the spline root is moved to
            // the origin. The same order then restores each point, so the points keep their world
            // positions while their local coordinates now equal their world coordinates.
            Queue<Vector3> positions = new Queue<Vector3>();
            foreach (var point in _navSpline.ControlPointsList)
            {
                positions.Enqueue(point.transform.position);
            }

            _navSpline.transform.position = Vector3.zero;

            foreach (var point in _navSpline.ControlPointsList)
            {
                point.transform.position = positions.Dequeue();
            }
        }

        private bool _hasStartedCreatingItems;
        public void CreateItemsAlongSpline()
        {
            if (_hasStartedCreatingItems)
            {
                return;
            }
            StartCoroutine(CreateItemsCoroutine());
            // The flag makes a later call from either Start or the controller return without
            // starting a second coroutine.
            _hasStartedCreatingItems = true;
        }

        private IEnumerator CreateItemsCoroutine()
        {
            // Any playing side other than Both uses the one-handed generator. The other generator
            // is deactivated, so its spawners are not found below.
            var is1Handed = GlobalBehaviours.Global.UserSettings.PlayingSide != Side.Both;
            var activeGen = is1Handed ? _generators1Hand : _generators2Hand;
            var inactiveGen = is1Handed ? _generators2Hand : _generators1Hand;
            
            activeGen.gameObject.SetActive(true);
            inactiveGen.gameObject.SetActive(false);

            var spawners = activeGen.GetComponentsInChildren<RaftingCollectibleSpawner>();
            // Hanging spawners are looked up under the whole block. GetComponentsInChildren skips
            // inactive objects, so any under the disabled generator are left out.
            var hangingSpawners = GetComponentsInChildren<HangingItemSpawner>();
            var preparedSpawners = new List<RaftingCollectibleSpawner>();

            // The cutoff and all spawner setup happen one frame after the generators are switched.
            yield return null;

            // One cutoff is computed for the whole block and applied to both kinds of spawner.
            var cutoffPoint = GetSpawnCutoffPoint();

            foreach (var hSpawner in hangingSpawners)
            {
                hSpawner.SetSpline(_navSpline);
                
                if (!IsSpawnValid(hSpawner, cutoffPoint))
                {
                    continue;
                }
                
                // Hanging items are always arm raises at arc position 1, spawned at the Standard
                // item position for lateral 0. Two-hand spawners get Side.Both.
                var spawnInfo = new SpawnInfo
                {
                    IsArmRaise = true,
                    ReactionTime = _objectManager.ReactionTime,
                    Side = hSpawner.IsTwoHand ? Side.Both : hSpawner.Side,
                    ArcPos = 1,
                    SpawnPos = _objectManager.GetPositionForItemType(CollectibleObjectType.Standard, 0)
                };

                var type = hSpawner.IsTwoHand ? CollectibleObjectType.TwoHand : CollectibleObjectType.Standard;

                hSpawner.PrepareItems(_objectManager.GetHangingItem(type), new List<SpawnInfo> {spawnInfo});
                // With LowRomEnabled, items are prepared and registered but not spawned here.
                if (!DebugUtils.LowRomEnabled)
                {
                    hSpawner.SpawnCollectibles();
                }
                
                preparedSpawners.Add(hSpawner);

                // The hanging spawner copies the rotation of the nearest side spawner. With no
                // side spawners, its rotation stays unchanged.
                var closestSpawner =
                    spawners.Where(s => s != hSpawner).OrderBy(s => Vector3.Distance(s.transform.position, hSpawner.transform.position)).FirstOrDefault();

                if (closestSpawner != null)
                {
                    hSpawner.transform.eulerAngles = closestSpawner.transform.eulerAngles;
                }

                // Yielding after each spawner spreads the setup over several frames.
                yield return null;
            }

            // The queue carries over between spawners, and a new pattern queue is fetched only
            // when it is empty, so rejected spawners use up no item.
            var itemQueue = new Queue<ItemInfo>();
            foreach (var spawner in spawners)
            {
                spawner.SetSpline(_navSpline);
                // Side spawners are also rejected within 40 units of the player or within 20 units
                // of any hanging spawner.
                if (!IsSpawnValid(spawner, cutoffPoint) || IsTooCloseToPlayer(spawner) || IsTooCloseToHangingSpawner(spawner, hangingSpawners))
                {
                    continue;
                }

                if (itemQueue.Count == 0) // generate another pattern set
                {
                    itemQueue = _objectManager.GetPatternQueue();
                }
                
                var nextItem = itemQueue.Dequeue();
                // The controller is chosen from the item type, so a Double uses one controller for
                // both of its items.
                var golfBallController = _objectManager.GetSideItemToSpawn(nextItem.Type);
                
                var spawnInfoList = new List<SpawnInfo>
                {
                    new SpawnInfo
                    {
                        // A Double with Position 0.3 and SecondaryPosition 0.8 gives a left first
                        // item at arc 1.3 and a right second item at arc 0.2.
                        IsArmRaise = CollectibleObjectManager.IsArmRaise(nextItem.Position),
                        Side = nextItem.FirstItemSide,
                        ArcPos = nextItem.ArcPosition(nextItem.FirstItemSide, nextItem.Position),
                        SpawnPos = _objectManager.GetPositionForItemType(nextItem.Type, nextItem.Position),
                        ReactionTime = _objectManager.ReactionTime
                    }
                };
                // Only Double items get a second SpawnInfo, built from SecondaryPosition and
                // SecondItemSide.
                if (nextItem.Type == CollectibleObjectType.Double)
                {
                    spawnInfoList.Add(new SpawnInfo
                    {
                        IsArmRaise = CollectibleObjectManager.IsArmRaise(nextItem.SecondaryPosition),
                        Side = nextItem.SecondItemSide,
                        ArcPos = nextItem.ArcPosition(nextItem.SecondItemSide, nextItem.SecondaryPosition),
                        SpawnPos = _objectManager.GetPositionForItemType(nextItem.Type, nextItem.SecondaryPosition),
                        ReactionTime = _objectManager.ReactionTime
                    });
                }
                    
                spawner.PrepareItems(golfBallController, spawnInfoList);
                if (!DebugUtils.LowRomEnabled)
                {
                    spawner.SpawnCollectibles();
                }

                preparedSpawners.Add(spawner);
                yield return null;
            }

            // Hanging and side spawners are merged and ordered by relative spline position, so the
            // object manager receives them in order along the spline.
            preparedSpawners = preparedSpawners.OrderBy(s => s.RelativeSplinePos).ToList();
            
            _objectManager.AddNewSpawnersToList(preparedSpawners);

            HasFinishedCreatingItems = true;
        }

        private bool IsTooCloseToHangingSpawner(RaftingCollectibleSpawner spawner, HangingItemSpawner[] hangingSpawners)
        {
            return hangingSpawners.Any(h => Vector3.Distance(h.transform.position, spawner.transform.position) < 20f);
        }

        private bool IsTooCloseToPlayer(RaftingCollectibleSpawner spawner)
        {
            // The check uses the player's position at the moment this spawner is tested.
            return Vector3.Distance(_player.transform.position, spawner.transform.position) < 40f;
        }
        
        private bool IsSpawnValid(RaftingCollectibleSpawner spawner, float cutoffPoint)
        {
            // Any cutoff of 1 or more, including the default of 2, accepts every spawner.
            if (cutoffPoint >= 1) // always spawn when its guaranteed to be within the play time
            {
                return true;
            }
            return spawner.RelativeSplinePos < cutoffPoint;
        }

        private const float DefaultCutoffValue = 2;
        private const float ExtraBuffer = 2f;

        /// <summary>
        ///     Gets the position on this spline to stop spawning new items at
        ///     returns 1 if the whole spline works
        /// </summary>
        /// <returns></returns>
        private float GetSpawnCutoffPoint()
        {
            // Without a current spline, a time goal or a positive target speed, the default is
            // returned and the whole spline is used.
            if (_player.CurrentSpline == null || !_gameControl.ActivityTimer.HasTimeGoal || _player.TargetSpeed <= 0)
            {
                return DefaultCutoffValue;
            }

            // This value is a distance: remaining seconds times target speed, so 30 seconds at
            // speed 2 gives 60 units.
            var timeLeftInMove = (float)_gameControl.ActivityTimer.RemainingTime.TotalSeconds * _player.TargetSpeed;
            
            if (!_player.IsFirstSpline)
            {
                // Once the mover has recorded a spline, the rest of the current spline and a
                // buffer of 2 are subtracted, so 60 - (2 + 10) = 48.
                timeLeftInMove -= ExtraBuffer + _player.GetRemainingDistanceOnCurrentSpline();
            }

            if (timeLeftInMove < _navSpline.Length)
            {
                // A 96-long spline with 48 units left gives a cutoff of 0.5, so only spawners in
                // its first half get items.
                return timeLeftInMove / _navSpline.Length;
            }

            return DefaultCutoffValue;
        }

        /// <summary>
        /// Per-item spawn settings handed to a spawner's PrepareItems: one per item, and two for a
        /// Double.
        /// </summary>
        public class SpawnInfo
        {
            public bool IsArmRaise;
            public Side Side;
            public float ArcPos;
            public Vector3 SpawnPos;
            public float ReactionTime;
        }
    }
}
