/*
 * Moves a platform between two markers while the climber holds it. While the attached Ledge is
 * focused, Update places the platform along the start-to-end segment by evaluating a curve against
 * elapsed time. When focus is lost, a coroutine slides it to the point on the segment nearest the
 * climber's current ledge. Speed is interpolated from the global Reflex parameter, and another
 * platform's elapsed time can be borrowed to keep two platforms in step.
 */
using System.Collections;
using General;
using General.Attributes;
using General.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.RockClimb
{
    public class MovingPlatform : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Transform _startPosition;
        [SerializeField]
        private Transform _endPosition;

        [SerializeField]
        private float _moveRateMin = 0.1f;
        [SerializeField]
        private float _moveRateMax = 1f;
        /// <summary>
        /// Mathf.Lerp clamps Reflex to 0..1, so the rate stays between the two serialized limits;
        /// e.g. Reflex 0.5 with the defaults gives 0.55.
        /// </summary>
        public float MoveRate => Mathf.Lerp(_moveRateMin, _moveRateMax, Activity.General.GlobalPlayerParameters.Reflex);

        [SerializeField]
        private MovingPlatform _syncWithPlatform;
        [FindInScene]
        private RockClimberController _rockClimber;
        [SerializeField]
        private float _startOffset;
        [SerializeField]
        private AnimationCurve _moveCurve;
        [SerializeField]
        private bool _scaleMoveRateBasedOnDistance;
        private float distanceBetweenNodes;
        
        private bool _startElevator;
        /// <summary>
        /// Elapsed movement time; it keeps growing across enter and exit cycles and is also read by
        /// any platform synced to this one.
        /// </summary>
        private float time;
        private Coroutine moveRoutine;

        protected override void Start()
        {
            base.Start();
            distanceBetweenNodes = (_endPosition.transform.position - _startPosition.transform.position).magnitude;
            GetComponent<Ledge>().OnFocusedEvent.AddListener(ElevatorEnter);
            GetComponent<Ledge>().FocusLostEvent.AddListener(ElevatorExit);
        }

        private void ElevatorEnter() {
            _startElevator = true;
            _rockClimber.TakingElevator(this);
        }

        private void ElevatorExit() {
            _startElevator = false;
            if (moveRoutine != null) {
                StopCoroutine(moveRoutine);
            }
            // Any earlier settle coroutine is stopped first, so two coroutines never drive the
            // position at once.
            moveRoutine = StartCoroutine(MoveElevatorToClosestPoint(_rockClimber.CurrentLedge.transform.position));
        }

        private IEnumerator MoveElevatorToClosestPoint(Vector3 point) {
            // The target is the point on the segment closest to the ledge, so the platform never
            // leaves its track while settling.
            Vector3 finalPoint = GameMath.GetClosestPointOnLineSegment(point, _startPosition.position, _endPosition.position);
            while (true) {
                time += Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, finalPoint, MoveRate*Time.deltaTime);
                yield return new WaitForEndOfFrame();
                var diff = transform.position - finalPoint;
                // Stops once within 0.1 units (squared distance 0.01), then snaps exactly onto the
                // target below.
                if (diff.sqrMagnitude < 0.01f) {
                    break;
                }
            }

            transform.position = finalPoint;
        }

        private void Update() {
            if (!_startElevator) {
                return;
            }

            float moverate = MoveRate;
            if (_scaleMoveRateBasedOnDistance) {
                // Dividing by the segment length turns the rate into units per second rather than
                // curve input per second; e.g. rate 1 on a 4-unit segment advances the curve input
                // by 0.25 per second.
                moverate = MoveRate / distanceBetweenNodes;
            }
            // When synced, the other platform's time drives this one, so both follow the same
            // curve phase, shifted only by _startOffset.
            float syncTime = _syncWithPlatform == null ? time : _syncWithPlatform.time;
            float movePercent = _moveCurve.Evaluate((syncTime + _startOffset) * moverate);
            transform.position = Vector3.Lerp(_startPosition.position, _endPosition.position, movePercent);
            time += Time.deltaTime;
        }
    }
}
