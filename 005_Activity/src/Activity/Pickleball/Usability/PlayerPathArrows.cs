/*
 * Spawns pulses of PathArrow objects leading from the player toward the positioning ring while the
 * ball is headed for the player. Ball events drive it. A target change to the player starts the
 * pulse coroutine unless the player is sitting or has enough success points. Hits toward the
 * opponent add a point and misses on the player's side remove one, clamped to 0..7. Pulses stop
 * when the target changes away, when the ball's z is no longer beyond this object's, or when the
 * component is disabled.
 */
using System.Collections;
using General;
using General.Attributes;
using General.Globals;
using UnityEngine;

namespace Activity.Pickleball.Usability
{
    public class PlayerPathArrows : ValvotixMonoBehaviour
    {
        [SerializeField] private Ball _ball;
        [FindInScene] private PickleballPlayerController _player;
        [FindInScene] private PositioningRing _ring;
        [FindInScene] private PickleballController _gameController;
        private bool _visible;
        [SerializeField] private PathArrow _arrowPrefab;
        private const float ArrowLifetime = 1.5f;
        private const float TimeBetweenArrows = 0.1f;
        private float PulseDelay => 1.6f;
        private const float ForwardOffset = 0.104f;
        private const float TargetOffset = 0.4f;
        private const float DistBetweenArrows = 0.35f;
        /// <summary>
        /// Arrows are drawn only when at least one arrow spacing fits between the offset ends.
        /// </summary>
        private float MinSize => DistBetweenArrows;
        private Coroutine _pulseCoroutine;
        /// <summary>
        /// Guidance stops at 5 points, and points can climb to 7, so from 7 three misses (down to
        /// 4) are needed before arrows show again.
        /// </summary>
        private int _successPoints = 0;
        private const int NumSuccessPointsForDisable = 5;
        private const int MaxSuccessPoints = 7;

        private void OnEnable()
        {
            _ball.OnTargetChanged += CheckShowIndicator;
            _ball.OnBallHit +=  CheckIncreaseSuccess;
            _ball.OnBallMissed += CheckDecreaseSuccess;
        }

        private void OnDisable()
        {
            // The ball may already be destroyed when this is disabled, hence the null check before
            // unsubscribing.
            if (_ball != null)
            {
                _ball.OnTargetChanged -= CheckShowIndicator;
                _ball.OnBallHit -=  CheckIncreaseSuccess;
                _ball.OnBallMissed -= CheckDecreaseSuccess;
            }
            _visible = false;
            if (_pulseCoroutine != null)
                StopCoroutine(_pulseCoroutine);
            // Arrows are parented here when spawned, so this removes every arrow still fading.
            foreach (PathArrow arrow in transform.GetComponentsInChildren<PathArrow>())
            {
                Destroy(arrow.gameObject);
            }
        }

        void Update()
        {
            CheckForDisappear();
        }

        private void CheckShowIndicator(BallTargeting target)
        {
            // No arrows are offered while the player is sitting or after enough successful
            // returns.
            if (_gameController.IsSitting)
                return;

            if (_successPoints >= NumSuccessPointsForDisable)
                return;
            
            _visible = target == BallTargeting.Player;
            if (_visible)
                _pulseCoroutine = StartCoroutine(ArrowPulses());
            else
            {
                _visible = false;
                if(_pulseCoroutine != null)
                    StopCoroutine(_pulseCoroutine);
            }
        }

        /// <summary>
        /// Checked every frame; pulses end when the ball's z is not beyond this object's.
        /// </summary>
        private void CheckForDisappear()
        {
            if (_ball.transform.position.z > transform.position.z)
                return;
            
            _visible = false;
            if(_pulseCoroutine != null)
                StopCoroutine(_pulseCoroutine);
        }

        private IEnumerator ArrowPulses()
        {
            // Waits one frame before the first pulse.
            yield return null;

            while (_visible)
            {
                Vector3 playerPos = _player.transform.position;
                playerPos.z += ForwardOffset;
                var ringPos = _ring.transform.position;
                // The line starts 0.4 from the player toward the ring and ends 0.4 short of the
                // ring.
                Vector3 arrowPos = Vector3.MoveTowards(playerPos, ringPos, TargetOffset);
                Vector3 realPosition = Vector3.MoveTowards(ringPos, playerPos, TargetOffset);
                // Subtracting 0.8 removes both 0.4 end offsets, leaving the length of the line to
                // fill.
                float dist = Vector3.Distance(playerPos, ringPos) - 0.8f;
                if (dist >= MinSize)
                {
                    // For example, a player-to-ring distance of 2.0 gives a dist of 1.2 and 3 gaps
                    // of 0.4, so 4 arrows are placed 0, 0.4, 0.8 and 1.2 along the line.
                    int numArrows = Mathf.FloorToInt(dist / DistBetweenArrows);
                    if (numArrows <= 0)
                        numArrows++;
                    float realDistBetweenArrows = dist / numArrows;
                    numArrows += 1;
                    // Arrows face Right when the ring lies at greater x than the player.
                    Side pointingDir = ringPos.x > playerPos.x ? Side.Right : Side.Left;
                    int numArrowsSpawned = 0;
                    while (numArrowsSpawned < numArrows)
                    {
                        PathArrow arrow = Instantiate(_arrowPrefab, transform);
                        // Each arrow receives the ring position as its target, so it fades once
                        // the player is nearer the ring than the arrow.
                        arrow.PlaceArrow(arrowPos, pointingDir, ArrowLifetime, ringPos, _player);
                        arrowPos = Vector3.MoveTowards(arrowPos, realPosition, realDistBetweenArrows);
                        numArrowsSpawned++;
                        // The 0.1 s spacing makes each line appear as a sweep toward the ring,
                        // followed by a 1.6 s pause before the next pulse.
                        yield return new WaitForSeconds(TimeBetweenArrows);
                    }

                    yield return new WaitForSeconds(PulseDelay);
                }
                else
                {
                    // When the player is too close to the ring, the coroutine rechecks every frame
                    // without spawning.
                    yield return null;
                }
            }
        }

        private void CheckIncreaseSuccess(BallTargeting target)
        {
            // Only hits sent toward the opponent count as a success.
            if (target == BallTargeting.Opponent)
                _successPoints = Mathf.Clamp(_successPoints + 1, 0, MaxSuccessPoints);
        }

        private void CheckDecreaseSuccess(BallTargeting target)
        {
            if (target == BallTargeting.Player)
                _successPoints = Mathf.Clamp(_successPoints - 1, 0, MaxSuccessPoints);
        }
    }
}
