/*
 * Records Unity Analytics custom events for pickleball play. Awake subscribes to the ball's
 * volley-complete and missed events, the input's swing event and the swing controller's success
 * event. Each handler builds one CustomEvent and passes it to
 * AnalyticsService.Instance.RecordEvent.
 */
using General;
using General.Globals;
using Unity.Services.Analytics;
using UnityEngine;

namespace Activity.Pickleball
{
    public class PickleballAnalytics : MonoBehaviour
    {
        [SerializeField] private PickleballController _gameController;
        
        [SerializeField] private Ball _ball;
        
        [SerializeField] private PickleballSwingController _playerSwing;
        [SerializeField] private PickleballSwingInput _playerInput;

        private void Awake()
        {
            _ball.OnVolleyComplete += OnVolleyComplete;
            _playerInput.OnSwing += OnSwingAttempt;
            _playerSwing.OnSwingSuccess += OnSwingSuccess;
            _ball.OnBallMissed += OnBallMissed;
        }

        /// <summary>
        /// Logs a swing attempt only while the ball has a trajectory. distFromIntercept is the
        /// intercept X minus the swing object's X, negated for left swings so both sides are
        /// measured in mirrored terms. For example, intercept 0.5, position 0.2 and a left swing
        /// give -0.3. distFromBall is the ball's Z minus the swing object's Z at the moment of the
        /// swing.
        /// </summary>
        private void OnSwingAttempt(Side swingSide)
        {
            if (_ball.CurrentTrajectory == null)
            {
                return;
            }

            Vector3 swingPosition = _playerSwing.transform.position;
            
            float distFromIntercept = _ball.CurrentTrajectory.InterceptPoint.x - swingPosition.x;
            float distFromBall = _ball.transform.position.z - swingPosition.z;

            if (swingSide == Side.Left)
            {
                distFromIntercept *= -1;
            }
            
            CustomEvent e = new CustomEvent("pickleballSwingAttempt")
            {
                { "side", swingSide.ToString() },
                { "distFromIntercept", distFromIntercept },
                { "distFromBall", distFromBall },
            };
            
            AnalyticsService.Instance.RecordEvent(e);
        }

        private void OnSwingSuccess(Side swingSide, float accuracy, float timing)
        {
            CustomEvent e = new CustomEvent("pickleballSwingResult")
            {
                { "side", swingSide.ToString() },
                { "accuracy", accuracy },
                { "timing", timing }
            };

            AnalyticsService.Instance.RecordEvent(e);
        }

        /// <summary>
        /// A miss aimed at the player is logged as the player missing; any other target is logged
        /// as the player scoring.
        /// </summary>
        private void OnBallMissed(BallTargeting target)
        {
            CustomEvent e = target == BallTargeting.Player
                ? new CustomEvent("pickleballPlayerMissed")
                : new CustomEvent("pickleballPlayerScored");
            
            AnalyticsService.Instance.RecordEvent(e);
        }

        /// <summary>
        /// Adds the game controller's difficulty level to the event, and also writes a console line
        /// with the hit count and winner.
        /// </summary>
        private void OnVolleyComplete(int playerHits, BallTargeting volleyWinner)
        {
            CustomEvent e = new CustomEvent("pickleballVolleyResult")
            {
                { "playerHits", playerHits },
                { "winner", volleyWinner.ToString() },
                { "difficultyLevel", _gameController.DifficultyLevel}
            };

            AnalyticsService.Instance.RecordEvent(e);
            Debug.LogFormat("Volley complete. {0} player hits | {1} scored", playerHits, volleyWinner);
        }
    }
}
