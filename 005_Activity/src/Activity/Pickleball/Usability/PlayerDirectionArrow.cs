/*
 * Shows an arrow in front of the player pointing sideways toward the positioning ring while the
 * ball is headed to the player. A ball target change sets visibility and snaps alpha to zero. Each
 * FixedUpdate while visible, it moves the arrow to the player and hides it once the ball's z is no
 * longer beyond the arrow's. It also eases alpha toward a value that grows with the player's x
 * distance from the ring. A tweened fade blocks these per-frame alpha steps until the fade
 * completes.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Pickleball.Usability
{
    public class PlayerDirectionArrow : ValvotixMonoBehaviour
    {
        [SerializeField] private Renderer _arrowRenderer;
        private bool _visible;
        private bool _isFading;
        private bool _inRange;
        private const float FadeSpeed = 2.5f;
        private const float MaxDistFromTarget = 1.2f;
        private const float MinDistFromTarget = 0.5f;
        private float _alpha;
        private const float MaterialAlphaMult = 0.75f;
        private const float MinAlpha = 0;

        private const float ForwardOffset = 0.104f;

        protected override void Start()
        {
            base.Start();

            _ball.OnTargetChanged += OnTargetChanged;
            // Starts fully transparent until the ball targets the player.
            SetAlpha(MinAlpha, 0, 0);
        }

        void FixedUpdate()
        {
            if(_visible == false)
                return;
            
            UpdatePosition();
            CheckForDisappear();
            
            float distRatio = GetDistRatioFromTarget();
            // With MinAlpha at 0, the target alpha equals the distance ratio.
            float alpha = Mathf.Lerp(MinAlpha, 1, distRatio);

            UpdateAlpha(alpha);
        }

        private void OnTargetChanged(BallTargeting target)
        {
            _visible = target == BallTargeting.Player;
            
            SetAlpha(MinAlpha, 0, 0);
        }

        /// <summary>
        /// Killing the material tween first lets the new fade replace any running one. _isFading is
        /// cleared only by OnComplete, which keeps UpdateAlpha paused until then.
        /// </summary>
        private void SetAlpha(float alpha, float duration, float delay)
        {
            _isFading = true;
            _alpha = alpha;

            _arrowRenderer.material.DOKill();
            // The material alpha is capped at 0.75 of the logical alpha.
            _arrowRenderer.material.DOFade(alpha * MaterialAlphaMult, duration).SetDelay(delay).OnComplete(() => _isFading = false);
        }

        private void UpdatePosition()
        {
            // Without a current trajectory the arrow keeps its last position and rotation.
            if (_trajectoryController.CurrentTrajectory == null)
            {
                return;
            }
            
            var ringPos = _ring.transform.position;
            float ringX = ringPos.x;
            
            Vector3 playerPos = _player.transform.position;

            transform.position = playerPos + Vector3.forward * ForwardOffset;
            
            // Points toward the ring's x: -90 when the player is to its right, 90 otherwise.
            _arrowRenderer.transform.localEulerAngles = new Vector3(-90, 0, playerPos.x > ringX ? -90 : 90);
        }

        private void UpdateAlpha(float alpha)
        {
            if(_isFading)
                return;
            
            float step = FadeSpeed * Time.deltaTime;
            // At 2.5 per second, going from 0 to 1 takes 0.4 s.
            _alpha = Mathf.MoveTowards(_alpha, alpha, step);

            var color = _arrowRenderer.material.color;
            color.a = _alpha * MaterialAlphaMult;
            _arrowRenderer.material.color = color;
        }

        private float GetDistRatioFromTarget()
        {
            // Reads the arrow's own position, which UpdatePosition keeps at the player's x.
            var playerPos = transform.position;
            float playerX = playerPos.x;
            var playerDist = Mathf.Abs(playerX - _ring.transform.position.x);

            // As written, an x distance of 1.4 gives 1.4 - 0.5 / 1.2 - 0.5, about 0.48, before
            // clamping to 0..1.
            float ringAdjusted = playerDist - MinDistFromTarget / MaxDistFromTarget - MinDistFromTarget;
            return Mathf.Clamp01(ringAdjusted);
        }
        
        private void CheckForDisappear()
        {
            // The arrow stays while the ball's z is beyond its own. Otherwise it is hidden with a
            // 0.5 s fade after a 0.5 s delay.
            if (_ball.transform.position.z > transform.position.z)
                return;
            
            _visible = false;
            SetAlpha(MinAlpha, 0.5f, 0.5f);
        }

        #region References

        [FindInScene] private Ball _ball;
        [FindInScene] private BallTrajectoryController _trajectoryController;
        [FindInScene] private PickleballPlayerController _player;
        [FindInScene] private PositioningRing _ring;

        #endregion
    }
}
