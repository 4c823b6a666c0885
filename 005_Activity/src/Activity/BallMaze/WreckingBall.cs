/*
 * Runs a swinging wrecking-ball obstacle whose swing is played by an Animator. Start hooks the
 * ball end's bounce callback, which sets _hasHitPlayer, and sets the animation start point. Update
 * checks whether the player has passed, moves a shadow decal under the ball end and, in the
 * Windows editor, resets the animator speed to _speed, which overrides any SetDifficulty scaling
 * there.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using General.Attributes;


namespace Activity.BallMaze
{
    public class WreckingBall : Obstacle
    {
        [FindInScene] private BallMazeSphere _playerSphere;
        [SerializeField] [Range(0.1f, 2f)] private float _speed = 1f;
        [SerializeField] private Animator _wreckingBallAnimator;
        [SerializeField] [Range(0f, 1f)]private float _wreckingBallStartPosition;
        [SerializeField] private bool _randomizeStart;
        [SerializeField] private ch.sycoforge.Decal.EasyDecal _shadowDecal;
        [SerializeField] private LayerMask _shadowCastLayer;
        [SerializeField] private BouncyObstacle _ballEnd;
        private const float ShadowCastDistance = 20f;
        private const float MaxShadowSize = 7.5f;
        private const float MinAnimationSpeedMultiplier = 0.75f; // the starting animation speed is multiplied by this
        private const float MaxAnimationSpeedMultiplier = 1.25f; // the starting animation speed is multiplied by this
        private bool _scored = false;
        private bool _hasHitPlayer;
        private const float ScoringDistBuffer = 5f;
        protected override void Start()
        {
            base.Start();
            _ballEnd.OnBounce += OnWreckingBallHitPlayer;
            if (_randomizeStart)
                _wreckingBallStartPosition = UnityEngine.Random.Range(0f, 1f);
            _wreckingBallAnimator.SetFloat("StartTime", _wreckingBallStartPosition);
        }
        private void Update()
        {
            CheckForScoring();

            if (Physics.Raycast(new Ray(_ballEnd.transform.position, Vector3.down), out var hit, ShadowCastDistance, _shadowCastLayer)) {
                var dist = Vector3.Distance(transform.position, hit.point);
                _shadowDecal.transform.position = hit.point;
                // The shadow shrinks linearly with the distance from this object's pivot to the
                // ground point: at 10 units it is (1 - 10/20) * 7.5 = 3.75, and at 0 units it is
                // the full 7.5.
                _shadowDecal.transform.localScale = Vector3.one * (1f - dist/ShadowCastDistance) * MaxShadowSize;
            }
            if (Application.platform == RuntimePlatform.WindowsEditor && !Mathf.Approximately(_speed, _wreckingBallAnimator.speed))
            {
                _wreckingBallAnimator.speed = _speed;
            }
        }

        public override void SetDifficulty(float difficultyRatio)
        {
            // Lerp clamps the ratio to 0..1, so the multiplier stays between 0.75 and 1.25; with
            // _speed 1, a ratio of 0.5 gives speed 1.
            _wreckingBallAnimator.speed = _speed * Mathf.Lerp(MinAnimationSpeedMultiplier, MaxAnimationSpeedMultiplier, difficultyRatio);
        }
        
        void CheckForScoring()
        {
            if (_hasHitPlayer)
                return;
            if (_scored)
                return;
            // The player counts as past only when more than 5 units further along z than this
            // obstacle, and only if no bounce was reported first.
            if (_playerSphere.transform.position.z < transform.position.z + ScoringDistBuffer)
                return;
            
            _scored = true;
        }

        void OnWreckingBallHitPlayer()
        {
            _hasHitPlayer = true;
        }
    }
}
