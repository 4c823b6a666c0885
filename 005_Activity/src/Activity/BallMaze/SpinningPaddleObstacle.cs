/*
 * Spins a set of paddles and a center cylinder around the vertical axis at a difficulty-scaled
 * speed, and offers editor-only tools that rebuild the paddles. The editor methods run only
 * outside play mode and only when a reference paddle and paddle root are assigned. UpdatePaddles
 * collects the existing child paddles, UpdateNumPaddles rebuilds them at even angles from the
 * reference, and UpdatePaddleLength resizes them. Each rebuild method reports through madeChange
 * whether it altered anything.
 */
using System.Collections.Generic;
using System.Linq;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    public class SpinningPaddleObstacle : Obstacle
    {
        [FindInScene]
        private BallMazeActivityController _activityController;
        
        [SerializeField]
        private Transform _paddleRoot;

        [SerializeField]
        private Paddle _referencePaddle;

        [SerializeField]
        [HideInInspector]
        private List<Paddle> _paddles;

        [SerializeField]
        [Range(1, 4)]
        private int _numPaddles = 1;

        [SerializeField]
        [Range(1, 90)]
        private float _spinSpeed = 15f;

        [SerializeField]
        private bool _spinClockwise = true;

        [SerializeField]
        private Transform _centerCylinder;

        [SerializeField]
        [Range(1, 5)]
        private float _paddleLength = 3;

        [SerializeField]
        private bool _randomizeSpinDirection;

        
        const float MinSpeedMultiplier = 0.4f;
        const float MaxSpeedMultiplier = 1.25f;
        private float _actualSpinSpeed;

        protected override void Awake()
        {
            base.Start();
            
            // When randomization is on, each direction has roughly even odds, and the result
            // overrides the serialized choice.
            if (_randomizeSpinDirection)
                _spinClockwise = Random.Range(0.0f, 1.0f) > 0.5f;
        }
        
        private bool CanUpdate()
        {
            if (Application.isPlaying) return false;
            if (_referencePaddle == null) return false;
            return _paddleRoot != null;
        }
        
        public void UpdatePaddles()
        {
            if (!CanUpdate()) return;
            
            _paddles = new List<Paddle>();
            _paddles.AddRange(_paddleRoot.GetComponentsInChildren<Paddle>());
        }
        
        private void Update()
        {
            // A missing controller does not stop the spin; only a finished activity does.
            if (_activityController != null && _activityController.Finished) return;
            
            var clockwiseMultiplier = _spinClockwise ? 1 : -1;
            // Speed is in degrees per second around Y. With _spinSpeed 15 this is 6°/s at ratio 0
            // and 18.75°/s at ratio 1, and the sign sets the direction. The cylinder and the
            // paddle root get the same increment, so they turn together.
            var rotationAmount = Vector3.up * _actualSpinSpeed * Time.deltaTime * clockwiseMultiplier;
            _centerCylinder.localEulerAngles += rotationAmount;
            _paddleRoot.transform.localEulerAngles += rotationAmount;
        }

        public void UpdateNumPaddles(out bool madeChange)
        {
            madeChange = false;
            if (!CanUpdate()) return;
            if (_paddles == null) return;
            // Guards the 360 / _numPaddles division below.
            if (_numPaddles == 0) return;
            if (_paddles.Count == _numPaddles) return;
            
            ClearCurrentPaddles();

            // Clearing leaves only the first list entry, so new paddles take indices 1 and up; for
            // 3 paddles they sit at 120° and 240° around the root.
            float offsetDegrees = 360f / _numPaddles;
            while (_paddles.Count < _numPaddles)
            {
                var newPaddle = Instantiate(_referencePaddle, _paddleRoot);
                newPaddle.transform.localEulerAngles = Vector3.up * offsetDegrees * _paddles.Count;

                newPaddle.SetPaddleLength(_paddleLength);
                _paddles.Add(newPaddle);
            }

            madeChange = true;
        }
        
        public void UpdatePaddleLength(out bool madeChange)
        {
            madeChange = false;
            if (Application.isPlaying) return;
            if (_paddles == null) return;
            // Compares against the reference paddle's y scale only, so the loop runs whenever that
            // scale differs from _paddleLength.
            if (Mathf.Approximately(_referencePaddle.transform.localScale.y, _paddleLength)) return;

            foreach (var paddle in _paddles)
            {
                paddle.SetPaddleLength(_paddleLength);
            }
            
            madeChange = true;
        }

        private void ClearCurrentPaddles()
        {
            if (_paddles.Count > 1)
            {
                for (int i = 1; i < _paddles.Count; i++)
                {
                    if (_paddles[i] == null) continue;
                    DestroyImmediate(_paddles[i].gameObject);
                }
            }

            // Destroyed objects compare equal to null under Unity's object equality, so this drops
            // them and keeps the first entry.
            _paddles = _paddles.Where(p => p != null).ToList();
        }

        public override void SetDifficulty(float difficultyRatio)
        {
            _actualSpinSpeed = _spinSpeed * Mathf.Lerp(MinSpeedMultiplier, MaxSpeedMultiplier, difficultyRatio);
        }
    }
}
