/*
 * Manages one ground arrow on the player's path. PlaceArrow positions and orients it, then it
 * settles 0.3 units down onto the ground while fading in. Each frame it counts down its lifetime,
 * and once that expires or the player gets nearer the target than the arrow, it fades out and
 * destroys itself.
 */
using DG.Tweening;
using General.Globals;
using UnityEngine;

namespace Activity.Pickleball.Usability
{
    public class PathArrow : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        private float _lifeTime;
        private PickleballPlayerController _player;
        private Vector3 _targetPos;
        private bool _dead;
        private const float AnimDuration = 0.5f;
        private const float VerticalOffset = 0.3f;
        private const float GroundOffset = 0.001f;
        
        public void PlaceArrow(Vector3 position, Side facingSide, float lifeTime, Vector3 targetPos, PickleballPlayerController player)
        {
            _targetPos = targetPos;
            _player = player;
            _lifeTime = lifeTime;
            // The arrow rests a hair above the ground; it starts VerticalOffset higher and tweens
            // down to this point.
            position.y = GroundOffset;
            Vector3 newPos = position + Vector3.up * VerticalOffset;
            transform.position = newPos;
            // The 90 on X lays the sprite flat; the Z angle is -90 for Right and 90 for any other
            // side.
            transform.localEulerAngles = new Vector3(90, 0, facingSide == Side.Right ? -90 : 90);
            Color c = _spriteRenderer.color;
            c.a = 0;
            _spriteRenderer.color = c;
            _spriteRenderer.DOFade(1, AnimDuration).SetEase(Ease.OutCubic);
            transform.DOMove(position, AnimDuration).SetEase(Ease.OutCubic);
        }

        private void Update()
        {
            _lifeTime -= Time.deltaTime;

            // _dead ensures the fade-and-destroy starts only once even though both conditions keep
            // being checked each frame.
            if ((_lifeTime <= 0 && !_dead) || (IsPlayerPastArrow() && !_dead))
            {
                _dead = true;
                FadeAndKill();
            }
        }

        private void FadeAndKill()
        {
            _spriteRenderer.DOFade(0, VerticalOffset).OnComplete(() => Destroy(gameObject));
        }

        /// <summary>
        /// For example, an arrow 1.0 from the target and a player 0.8 from it counts as passed.
        /// </summary>
        private bool IsPlayerPastArrow()
        {
            float distance = Vector3.Distance(transform.position, _targetPos);
            float distanceToPlayer = Vector3.Distance(_player.transform.position, _targetPos);
            return distanceToPlayer < distance;
        }
    }
}
