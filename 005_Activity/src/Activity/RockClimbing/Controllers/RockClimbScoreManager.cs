/*
 * Awards Rock Climb points and spawns star visuals. A ledge scores at most once, and only when the
 * altitude gained reaches MinLedgeHeight; ScoreStar and ScoreLadder add a point with no check.
 * During a rock shower, ground hits may spawn collectable stars. The chance rises after each hit
 * that spawned none, and stars are kept at least MinDistBetweenStars apart using _starList.
 */
using System.Linq;
using Activity.RockClimb;
using DG.Tweening;
using General;
using General.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.RockClimbing.Controllers {
    [UsedImplicitly]
    public class RockClimbScoreManager : ValvotixMonoBehaviour {
        [FindInScene]
        private RockClimbActivityController _gameControl;
        [FindInScene]
        private RockClimberController _player;
        [SerializeField]
        private StarPopup _starPopupPrefab;
        [SerializeField]
        private CollectableStar _starItem;

        #region Animation Constants
        /// <summary>
        /// How far a spawned star rises above the ground point, over MoveDuration seconds.
        /// </summary>
        private const float StarSpawnY = 0.75f;
        private const float MoveDuration = 0.65f;
        /// <summary>
        /// Seconds passed to the star's SetLifetime.
        /// </summary>
        private const float SpawnedStarLifetime = 7;
        #endregion
        
        /// <summary>
        /// Minimum altitude gain a ledge needs before it scores.
        /// </summary>
        private const float MinLedgeHeight = 0.5f;

        #region Star-spawning Constants
        /// <summary>
        /// Spawn chance is the numerator over this, so it rises in fifths.
        /// </summary>
        private const int GroundStarChanceDenominator = 5;
        private const float MinDistBetweenStars = 1.5f;
        #endregion
        
        public void ScoreStar() {
            _gameControl.ScoreManager.IncreaseScore();
        }

        public void ScoreLedge(Ledge finishedLedge, float dAltitude) {
            if (finishedLedge == null) {
                return;
            }
            
            // Already awarded, don't increment again
            if (finishedLedge.Scored) {
                return;
            }

            // Marked before the height check, so a ledge finished with too little gain is also
            // never scored later.
            finishedLedge.Scored = true;

            // Don't award points if we don't sufficiently climb
            if (dAltitude < MinLedgeHeight) {
                return;
            }
            
            _gameControl.ScoreManager.IncreaseScore();
            CreateStarPopupAtPlayerLocation();
        }

        public void ScoreLadder() {
            _gameControl.ScoreManager.IncreaseScore();
            CreateStarPopupAtPlayerLocation();
        }

        private void CreateStarPopupAtPlayerLocation() {
            var popup = Instantiate(_starPopupPrefab, _player.transform.position, Quaternion.identity);
            // Parented to this manager so the popups live under it in the hierarchy.
            popup.transform.parent = transform;
        }

        /// <summary>
        /// Starts at 1, a 1/5 = 20% chance.
        /// </summary>
        private int _groundStarChanceNumerator = 1;
        
        private System.Collections.Generic.List<CollectableStar> _starList = new System.Collections.Generic.List<CollectableStar>();

        public void CheckForCreateGroundStar(Vector3 position) {
            if (!_gameControl.RockClimbMessageManager.IsInRockShower) {
                return;
            }
            
            // The chance to spawn a star grows by 1/5 with each ground hit that did not spawn one
            var chance = _groundStarChanceNumerator / (float) GroundStarChanceDenominator;
            // After three misses the numerator is 4, giving 0.8. From 5 upward the chance is at
            // least 1, and Range(0f,1f) never exceeds 1, so only a nearby star can block the
            // spawn. The numerator keeps growing past 5 while stars block.
            if (Random.Range(0f, 1f) <= chance && !IsStarNearPosition(position)) {
                // Star Awarded
                CreateStarAtGroundPosition(position);
                _groundStarChanceNumerator = 1; // Reset chance to minimum
            }
            else {
                _groundStarChanceNumerator++;
            }
        }
        
        private void CreateStarAtGroundPosition(Vector3 position) {
            // Instantiated under this transform, then moved to the ground point.
            var starObject = Instantiate(_starItem, transform);

            // Move star up away from ground
            starObject.transform.position = position;
            // Eases the star up by StarSpawnY over MoveDuration.
            starObject.transform.DOMove(position + Vector3.up * StarSpawnY, MoveDuration).SetEase(Ease.InOutSine);
            starObject.SetLifetime(SpawnedStarLifetime);
            
            // Tracked so later spawns keep their distance.
            _starList.Add(starObject);
        }

        /// <summary>
        /// The filter drops stars that were destroyed, since Unity compares destroyed objects equal
        /// to null. The list is rebuilt on each call before the distance test.
        /// </summary>
        private bool IsStarNearPosition(Vector3 position) {
            // Remove destroyed entries (star collected)
            _starList = _starList.Where(s => s != null).ToList();

            // Check if any star is too close
            return _starList.Any(s =>
                Vector3.Distance(s.transform.position, position) < MinDistBetweenStars
            );
        }
    }
}
