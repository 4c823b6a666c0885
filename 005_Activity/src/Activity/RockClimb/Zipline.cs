/*
 * Lets the climber ride a bar from this zipline to a paired one. While the climber stays in the
 * trigger within 1 unit on x, the prompt text shows and the climber's reach prompt is hooked. A
 * reach then starts a coroutine that locks input, switches camera and moves bar and climber to the
 * partner's bar over five seconds. Afterwards it places the climber on the partner's target ledge
 * and restores control. An end zipline ignores trigger events; a reminder sound can play if no
 * ride has started five seconds after waiting begins.
 */
using System.Collections;
using Activity.General;
using General;
using General.Attributes;
using General.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    public class Zipline : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Hashed once and shared, so the animator bool is set by id rather than by string.
        /// </summary>
        private static readonly int FallAnimation = Animator.StringToHash("Fall");

        [SerializeField]
        private Transform _ziplineBar;
        
        // These chose in the player this is to double as IK targets
        [SerializeField]
        private Transform _leftBarGrip;
        [SerializeField]
        private Transform _rightBarGrip;

        [SerializeField]
        private Transform _zipLineEnd;    
        [SerializeField]
        private Text _destinationText;
        
        [SerializeField]
        private Ledge _targetLedge;

        [SerializeField]
        private AudioSource _useZiplineSound;

        /// <summary>
        /// The destination: the bar travels to this partner's bar, and the climber ends on the
        /// partner's _targetLedge.
        /// </summary>
        [SerializeField]
        private Zipline _otherZipline;

        /// <summary>
        /// Set from the trigger when the climber comes in range and cleared on disconnect; the ride
        /// coroutine depends on it being set.
        /// </summary>
        private RockClimberController _rockClimber;

        [SerializeField]
        private bool _isEndZipline;
        
        public UnityEvent ZiplineStartUnityEvent;
        public UnityEvent ZiplineEndUnityEvent;
        
        private bool _ziplineStarted;
        /// <summary>
        /// Ride duration in seconds, counted in fixed time steps.
        /// </summary>
        private readonly float _zipTime = 5f;

        private readonly float _interactionDistance = 1f;
        private const float ZiplineInteractDelayThreshold = 5f;

        private bool _connectedToReachPrompt;

        /// <summary>
        /// Runs every physics step while a collider overlaps; the prompt connects only within
        /// _interactionDistance on x, so the climber must line up under the bar, not just enter the
        /// trigger.
        /// </summary>
        private void OnTriggerStay(Collider c) {
            if (_ziplineStarted || _isEndZipline) {
                return;
            }
            
            RockClimberController rockClimber = c.GetComponentInParent<RockClimberController>();
            if (!rockClimber) {
                return;
            }

            if (Mathf.Abs((rockClimber.Position - transform.position).x) < _interactionDistance) {
                _rockClimber = rockClimber;
                SetInteractingState(true);
            }
            else if (_rockClimber && !_ziplineStarted) {
                SetInteractingState(false);
            }
        }

        private void OnTriggerExit(Collider c) {
            if (_ziplineStarted || _isEndZipline) {
                return;
            }
            
            RockClimberController rockClimber = c.GetComponentInParent<RockClimberController>();
            if (rockClimber && _rockClimber) {
                SetInteractingState(false);
            }
        }

        /// <summary>
        /// _connectedToReachPrompt guards both directions, so repeated calls from OnTriggerStay
        /// never subscribe the handler twice.
        /// </summary>
        private void SetInteractingState(bool state) {
            if (state && !_connectedToReachPrompt) {
                _destinationText.gameObject.SetActive(true);
                ConnectToReachPrompt();
            }
            else if (!state && _connectedToReachPrompt) {
                _destinationText.gameObject.SetActive(false);
                DisconnectFromReachPrompt();
            }
        }

        private void ConnectToReachPrompt() {
            Debug.Log("Zipline:ConnectToReachPrompt");
            // Sets the climber's override flag, subscribes RideZipline to the reach prompt and
            // turns on reach detection; DisconnectFromReachPrompt undoes each step in the same
            // order.
            _rockClimber.ReachActionOverride = true;
            _rockClimber.ReachClimbPrompt.HandReachedEvent += RideZipline;
            _rockClimber.DetectReaches(true);
            _connectedToReachPrompt = true;
        }

        private void DisconnectFromReachPrompt() {
            Debug.Log("Zipline:DisconnectFromReachPrompt");
            _rockClimber.ReachActionOverride = false;
            _rockClimber.ReachClimbPrompt.HandReachedEvent -= RideZipline;
            _rockClimber.DetectReaches(false);
            // Clearing the reference means any later use must first reconnect through
            // OnTriggerStay.
            _rockClimber = null;
            _connectedToReachPrompt = false;
        }

        private void RideZipline() {
            // The started flag blocks a second ride from repeated reach events and makes both
            // trigger handlers ignore the climber from then on; nothing here resets it.
            if (!_ziplineStarted) {
                StartCoroutine(ZiplineAnimation(_zipTime));
                _ziplineStarted = true;
            }
        }

        private IEnumerator ZiplineAnimation(float moveTime) {
            Debug.Log("ZiplineAnimation");
            CinemachineController.ChangeCamera("ZipCam");
            ZiplineStartUnityEvent.Invoke();
            // Input off, fall pose on, leg IK off and hand IK on, so the hands can be pinned to
            // the bar grips on each step.
            _rockClimber.InputOn = false;
            _rockClimber.ClimbAnimator.SetBool(FallAnimation, true);
            _rockClimber.IKController.RightFoot.Enabled = false;
            _rockClimber.IKController.LeftFoot.Enabled = false;
            _rockClimber.IKController.RightKnee.Enabled = false;
            _rockClimber.IKController.LeftKnee.Enabled = false;
            _rockClimber.IKController.LeftHand.Enabled = true;
            _rockClimber.IKController.RightHand.Enabled = true;
            _rockClimber.TakingZipline();
			
            // The start is captured once, so the Lerp runs from a fixed origin while the target is
            // re-read each step from the partner bar.
            Vector3 startPos = _ziplineBar.position;
            float time = 0;
            while (time < moveTime) {
                // Advances by the fixed step and yields WaitForFixedUpdate, so the ride lasts
                // about moveTime seconds of physics time; e.g. a 0.02 step over 5 seconds takes
                // 250 iterations.
                time += Time.fixedDeltaTime;
                float percent = time / moveTime;
                // Turns the bar to face along the travel direction from its start to the partner
                // bar.
                _ziplineBar.rotation = Quaternion.LookRotation(_otherZipline._ziplineBar.position - startPos);
                _ziplineBar.position = Vector3.Lerp(startPos, _otherZipline._ziplineBar.position, percent);
                // The climber hangs 2.9 units below the bar, and each hand IK target is snapped to
                // its grip.
                _rockClimber.transform.position = _ziplineBar.transform.position - Vector3.up * 2.9f;
                _rockClimber.IKController.RightHand.Transform.position = _rightBarGrip.position;
                _rockClimber.IKController.LeftHand.Transform.position = _leftBarGrip.position;
                yield return new WaitForFixedUpdate();
            }

            // Snaps exactly onto the partner bar in case the last step stopped short.
            _ziplineBar.position = _otherZipline._ziplineBar.position;
            _rockClimber.ClimbToLedge(_otherZipline._targetLedge, true, false);
            _rockClimber.InputOn = true;
            _rockClimber.ClimbAnimator.SetBool(FallAnimation, false);
            _rockClimber.IKController.RightFoot.Enabled = true;
            _rockClimber.IKController.LeftFoot.Enabled = true;
            _rockClimber.IKController.RightKnee.Enabled = true;
            _rockClimber.IKController.LeftKnee.Enabled = true;
            _rockClimber.EndedZipline();

            // Tears down the prompt subscription, which also clears _rockClimber.
            if (_rockClimber != null) {
                SetInteractingState(false);
            }

            CinemachineController.ResetCamera(false);

            // Only disconnects if still connected, since SetInteractingState above normally
            // already did.
            if (_connectedToReachPrompt) {
                DisconnectFromReachPrompt();
            }
            
            ZiplineEndUnityEvent.Invoke();
        }

        [ContextMenu("Update Zipline Connection")]
        public void UpdateZiplineConnectionInEditor() {
            // Editor helper: resets the partner's end marker to its own origin, moves this end
            // marker onto it, and sets the prompt text.
            _otherZipline._zipLineEnd.localPosition = Vector3.zero;
            _zipLineEnd.position = _otherZipline._zipLineEnd.position;
            _destinationText.text = "Reach Up!";
        }

        /// <summary>
        /// Starts the delayed reminder; the sound plays only if no ride has begun by then.
        /// </summary>
        public void BeginWaitingForZiplineInteraction() {
            StartCoroutine(ZiplineReminder());
        }

        private IEnumerator ZiplineReminder() {
            yield return new WaitForSeconds(ZiplineInteractDelayThreshold);

            if (!_ziplineStarted) {
                _useZiplineSound.Play();
            }
        }
    }
}
