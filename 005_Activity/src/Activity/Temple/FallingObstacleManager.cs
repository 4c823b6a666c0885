/*
 * Runs a pair of falling halves with one trigger. When the player's collision object enters the
 * trigger, the chosen side falls and a landing clip plays just before the fall ends. The obstacle
 * generator sets the side, shifts the halves apart by XOffset and sizes the trigger. WasHit is
 * true if either half was hit.
 */
using General.Attributes;
using General.Extensions;
using UnityEngine;
using General.Globals;

namespace Activity.Temple
{
    public class FallingObstacleManager : BaseTempleObstacle
    {
        [FindInScene]
        private TempleActivityController _activityController;

        [SerializeField]
        private FallingObstacle _leftFallingObstacle;

        [SerializeField]
        private FallingObstacle _rightFallingObstacle;

        [SerializeField]
        private ObstacleTrigger _obstacleTrigger;

        [SerializeField]
        private TempleObstacleSpacer _spacer;

        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private AudioClip _landingClip;

        [SerializeField]
        private float _xOffset;

        [SerializeField]
        private float _duration = 1f;

        /// <summary>
        /// Defaults to Right, so the right half falls if SetFallingSide is never called.
        /// </summary>
        private Side _side = Side.Right;

        public override  bool              WasHit        => _leftFallingObstacle.WasHit || _rightFallingObstacle.WasHit;
        public           FallingObstacle   LeftObstacle  => _leftFallingObstacle;
        public           FallingObstacle   RightObstacle => _rightFallingObstacle;
        public           ObstacleTrigger   Trigger       => _obstacleTrigger;
        public           TempleObstacleSpacer         Spacer        => _spacer;
        public           float             XOffset       => _xOffset;

        private void OnEnable()
        {
            // Subscribing only while enabled keeps a disabled manager from reacting to the
            // trigger.
            _obstacleTrigger.OnTriggered += HandleTriggered;
        }

        private void OnDisable()
        {
            _obstacleTrigger.OnTriggered -= HandleTriggered;
        }

        public void SetFallingSide(Side side, bool showBothSides)
        {
            _side = side;
            // With one side shown, only the half that will not fall is hidden.
            if (!showBothSides)
            {
                (_side == Side.Left ? _rightFallingObstacle : _leftFallingObstacle).gameObject.SetActive(false);
            }
        }

        private void HandleTriggered()
        {
            if (_side == Side.Left)
            {
                _leftFallingObstacle.Fall(_duration);
            }
            else if (_side == Side.Right)
            {
                _rightFallingObstacle.Fall(_duration);
            }

            StartCoroutine(FallingSound());
        }

        private System.Collections.IEnumerator FallingSound()
        {
            // The wait ends 0.1 s before the fall finishes so the clip lines up with the landing.
            // The clip is skipped if the source is inactive or the activity has finished.
            yield return new WaitForSeconds(_duration - .1f);
            if (_audioSource.isActiveAndEnabled && !_activityController.Finished)
                _audioSource.PlayOneShot(_landingClip);
        }
    }
}
