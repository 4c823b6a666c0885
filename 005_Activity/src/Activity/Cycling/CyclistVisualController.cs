/*
 * Drives a cyclist's rider animation and bike visuals each frame from its CyclistController. Pedal
 * speed feeds forward lean and animation speed, and the heading change since the previous update
 * becomes a smoothed side lean on the animator and a roll of the visual transform. The Animator
 * comes from the player avatar once PlayerAvatarFoundEvent fires, and Update does nothing before
 * then. Public methods let other code raise or lower a signalling arm, switch between pedaling and
 * coasting with feet off the pedals, and play DOTween skid-in and skid-out moves to the side of
 * the cyclist's lane.
 */
using System.Collections;
using DG.Tweening;
using General;
using General.Attributes;
using General.Avatars;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;

namespace Activity.Cycling
{
    public class CyclistVisualController : ValvotixMonoBehaviour
    {
        [GetComponent] private CyclistController _cyclistController = null;
        [GetComponent(Mode = GetComponentMode.IncludeChildren)] private CyclingBikeController _bikeController = null;

        private Transform _cyclistVisual = null;
        private Animator _cyclistAnimator = null;
        /// <summary>
        /// Smoothed pedal speed carried between frames; it is only updated while the feet are
        /// attached, so it holds its value while coasting.
        /// </summary>
        private float lastPedalSpeed = 0f;
        /// <summary>
        /// Previous frame's smoothed roll in degrees, used as the start of the next Lerp.
        /// </summary>
        private float lastLeanAngle = 0f;

        private float _sideLean = 0f;

        public float SideLean => _sideLean;

        /// <summary>
        /// Only refreshed when Update passes its guards, so the first frame after a pause or
        /// knock-off measures the whole turn since then.
        /// </summary>
        private Vector3 _lastForwardDirection = Vector3.zero;

        /// <summary>
        /// Cleared by DetachFeetFromPedals; while false, Update writes zero lean and speed instead
        /// of smoothing.
        /// </summary>
        private bool _feetAttached = true;

        protected override void Start()
        {
            base.Start();

            _cyclistVisual = _cyclistController.GetVisualTransform();
            _lastForwardDirection = transform.forward;
            
            _cyclistController.PlayerAvatarFoundEvent += FoundAvatar;
        }

        private void FoundAvatar(PlayerAvatar avatar)
        {
            _cyclistAnimator = avatar.GetComponentInChildren<Animator>();
        }

        private void Update()
        {
            // Each guard skips animation and lean entirely, leaving the animator values set on the
            // last frame in place.
            if (Singleton<GameTimeHelper>.Instance.Paused)
                return;

            if (_cyclistController.GameControl.Finished)
                return;

            if (_cyclistController.IsKnockedOff)
                return;

            if (_cyclistAnimator == null)
                return;

            float pedalSpeed = _cyclistController.GetPedalSpeed();

            if (_cyclistAnimator != null)
            {
                if (_feetAttached)
                {
                    // MoveTowards limits the change to 2 units per second. At 60 fps, going from 0
                    // to 3 rises about 0.033 per frame and takes 1.5 seconds.
                    float smoothForward = Mathf.MoveTowards(lastPedalSpeed, pedalSpeed, Time.deltaTime * 2f);

                    // Lean scales the smoothed speed so that 3 maps to 1, while SpeedModifier uses
                    // the raw speed capped at 1. For example, smoothed 2.4 gives lean 0.8, and raw
                    // 1.7 gives SpeedModifier 1.
                    _cyclistAnimator.SetFloat("ForwardLean", Mathf.Clamp(smoothForward / 3f, 0f, 1f));
                    _cyclistAnimator.SetFloat("SpeedModifier", pedalSpeed > 1f ? 1f : pedalSpeed);

                    // The bike gets the same two values as the animator, so the bike matches the
                    // rider.
                    _bikeController.SetBikeSpeed(Mathf.Clamp(smoothForward / 3f, 0f, 1f), pedalSpeed > 1f ? 1f : pedalSpeed);

                    lastPedalSpeed = smoothForward;
                }
                else
                {
                    _cyclistAnimator.SetFloat("ForwardLean", 0f);
                    _cyclistAnimator.SetFloat("SpeedModifier", 0f);
                    _bikeController.SetBikeSpeed(0f, 0f);
                }
            }

            UpdateBicycleVisuals();

            _lastForwardDirection = transform.forward;
        }

        private void UpdateBicycleVisuals()
        {
            _bikeController.UpdateVisuals();
            _bikeController.UpdateBikeSounds();

            Vector3 currentForward = transform.forward;
            Vector3 lastForward = _lastForwardDirection;

            // Flattening both vectors makes the angle a pure yaw about world up, ignoring slope
            // changes.
            currentForward.y = 0;
            lastForward.y = 0;

            float deltaRotation = Vector3.SignedAngle(lastForward, currentForward, Vector3.up);

            float maxLean = 10f;
            // Each degree of yaw in one frame gives 40 degrees of target lean, clamped to ±10, so
            // a 0.25 degree turn already saturates. A right turn (positive angle) gives a negative
            // target.
            float targetSideLean = Mathf.Clamp(-deltaRotation * 40, -maxLean, maxLean);

            // A Lerp with t = 2·deltaTime closes about 3.3% of the remaining gap per frame at 60
            // fps.
            float smoothLean = Mathf.Lerp(lastLeanAngle, targetSideLean, Time.deltaTime * 2f);

            // Normalized to -1..1 with the sign flipped back, so a right turn ends positive;
            // smoothLean -5 gives 0.5.
            _sideLean = Mathf.Clamp(-(smoothLean / maxLean), -1f, 1f);
            _cyclistAnimator.SetFloat("SideLean", _sideLean);

            lastLeanAngle = smoothLean;
            // Rolls the visual about its local z toward smoothLean degrees, and the Slerp by
            // deltaTime adds a second lag on top of the Lerp.
            _cyclistVisual.transform.localRotation = Quaternion.Slerp(
                _cyclistVisual.transform.localRotation, Quaternion.Euler(0, 0, smoothLean), Time.deltaTime);
        }

        /// <summary>
        /// Signal is -1 for Left and 1 for Right or Both; Signaling stays true until LowerArm.
        /// </summary>
        public void RaiseArm(Side s)
        {
            float multiplier = 1f;

            if (s == Side.Left)
                multiplier = -1f;

            _cyclistAnimator.SetBool("Signaling", true);
            _cyclistAnimator.SetFloat("Signal", multiplier);
        }

        public void LowerArm()
        {
            _cyclistAnimator.SetBool("Signaling", false);
        }

        /// <summary>
        /// Reverses DetachFeetFromPedals and also resets the bike controller's animation.
        /// </summary>
        public void AttachFeetToPedals()
        {
            _cyclistAnimator.SetBool("Cooldown", false);
            _feetAttached = true;
            _bikeController.ResetAnimation();
        }

        public void DetachFeetFromPedals()
        {
            _cyclistAnimator.SetBool("Cooldown", true);
            _feetAttached = false;
        }

        /// <summary>
        /// Lane 0 starts the offset on the left (negative x), lane 1 picks a random side and any
        /// other lane starts on the right. The visual slides from 10 units out back to its current
        /// local position over 3 seconds while its yaw returns from 70 degrees to zero.
        /// </summary>
        public void PlaySkidInFromRelevantSideAnimation()
        {
            float multiplier = 1f;

            if (_cyclistController.LaneIndex == 0)
                multiplier = -1f;

            // Mathf.Sign returns 1 for zero, so this always yields ±1.
            if (_cyclistController.LaneIndex == 1)
                multiplier = Mathf.Sign(Random.Range(-1f, 1f));

            float duration = 3f;
            float skidDistance = 10f;

            Vector3 skidInOffset = Vector3.right * multiplier * skidDistance;

            // Completes any running tween on the visual first, so the From offset and target
            // position are taken from its settled state.
            _cyclistVisual.DOComplete();
            _cyclistVisual.transform.DOLocalMove(
                    _cyclistVisual.transform.localPosition,
                    duration)
                .From(skidInOffset)
                .SetEase(Ease.OutBack);

            _cyclistVisual.transform.DOLocalRotate(
                    Vector3.zero,
                    duration + 1f,
                    RotateMode.Fast)
                .From(Vector3.up * 70 * -multiplier)
                .SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Mirrors skid-in: lane 0 exits right, lane 1 to a random side and others left, moving 50
        /// units out over 5 seconds while turning to 70 degrees yaw. The visual stays offset until
        /// another tween moves it.
        /// </summary>
        public void PlaySkidOutFromRelevantSideAnimation()
        {
            float multiplier = -1f;

            if (_cyclistController.LaneIndex == 0)
                multiplier = 1f;

            if (_cyclistController.LaneIndex == 1)
                multiplier = Mathf.Sign(Random.Range(-1f, 1f));

            float duration = 5f;
            float skidDistance = 50f;

            Vector3 skidInOffset = Vector3.right * multiplier * skidDistance;

            _cyclistVisual.DOComplete();
            _cyclistVisual.transform.DOLocalMove(skidInOffset, duration)
                .SetEase(Ease.InCirc);

            _cyclistVisual.transform.DOLocalRotate(
                    Vector3.up * 70 * multiplier,
                    duration + 1f,
                    RotateMode.Fast)
                .SetEase(Ease.OutCubic);
        }

        private IEnumerator SkidAnimation(float direction, float skidInDistance, float animLength)
        {
            yield return 0;
        }
    }
}
