/*
 * Squat obstacle: its trigger fades in instructions and queues a squat or lean-forward audio
 * prompt depending on stance, and while they are shown an arrow fills with the player's squat
 * value each frame. Reaching a full squat swaps the arrow for a checkmark and locks the squat. The
 * obstacle reports the collision here instead of to the player manager. The first collision
 * unlocks the squat and scores a dodge with success messages and metrics if the full squat was
 * reached; otherwise it hides the instructions and charges a squat collision. Reset returns
 * everything to its initial state.
 */
using DG.Tweening;
using General;
using General.Globals;
using General.Attributes;
using GlobalBehaviours;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Temple
{
    public class TempleSquatObstacle : ValvotixMonoBehaviour
    {
        [FindInScene] private TempleActivityController _activityController;
        [FindInScene] private TempleSceneController _sceneController;

        [SerializeField] private ObstacleTrigger _trigger;
        [SerializeField] private TempleObstacle _obstacle;
        [SerializeField] private Localize _instructionText;
        [SerializeField] private CanvasGroup _instructionGroup;
        [SerializeField] private Image _arrowBack;
        [SerializeField] private Image _arrowFill;
        [SerializeField] private Image _checkMark;

        private TempleInput Input => _sceneController.Player.Input;
        private TemplePlayerCollisionManager CollisionManager => _sceneController.Player.CollisionManager;

        private const string SquatAudioKey = "Audio/Slalom/Squat_Audio";
        private const string LeanForwardTextKey = "Slalom/LeanForward";
        private const string LeanForwardAudioKey = "Audio/Slalom/LeanForward_Audio";
        
        private bool _instructionsVisible;
        private bool _isPlayerSquattingEnough;
        private bool _completed;

        protected override void Awake()
        {
            base.Awake();
            // Awake runs Reset so the instructions start faded out and the checkmark hidden.
            Reset();

            _trigger.OnTriggered += HandleTrigger;
            _obstacle.OnCollide += HandleCollide;
            // Stops the obstacle from calling the player collision manager directly; HandleCollide
            // decides the outcome.
            _obstacle.TriggerPlayerCollision = false;
        }

        protected override void Start()
        {
            base.Start();
            // Sitting players get lean-forward text; otherwise the term stays as set in the scene.
            if (Global.UserSettings.Stance.IsSitting())
            {
                _instructionText.Term = LeanForwardTextKey;
            }
        }

        private void OnDestroy()
        {
            _trigger.OnTriggered -= HandleTrigger;
            _obstacle.OnCollide -= HandleCollide;
        }

        public void Reset()
        {
            _trigger.Reset();
            SetInstructionsVisible(false);
            _isPlayerSquattingEnough = false;
            _completed = false;
            _checkMark.enabled = false;
            _arrowFill.enabled = true;
            _arrowBack.enabled = true;
        }

        private void Update()
        {
            UpdateSquatUI();
        }

        private void HandleTrigger()
        {
            SetInstructionsVisible(true, 0.5f);
            // Any stance that isn't standing gets the lean-forward prompt.
            var audioKey = Global.UserSettings.Stance.IsStanding() ? SquatAudioKey : LeanForwardAudioKey;
            _sceneController.AudioPrompts.EnqueueAudio(audioKey);
        }

        private void HandleCollide()
        {
            // Unlocked on every collision, repeats included, so passing the obstacle releases the
            // lock set in UpdateSquatUI.
            Input.SetSquatLocked(false);
            if (_completed)
            {
                // Obstacle collision event may be fired multiple times
                return;
            }
            _completed = true;
            if (_isPlayerSquattingEnough)
            {
                // Player squatted "hard enough" as they approached this obstacle
                _activityController.OnDodgeObstacle(3, transform.position);
                _activityController.MessageManager.RegisterDodgeResult(true);
                _activityController.MessageManager.RegisterSquatResult(true);
                _activityController.TempleMetricManager.ReportSquat(true);
            }
            else
            {
                // Player is not squatting hard enough -> They just collided with this obstacle
                SetInstructionsVisible(false);
                CollisionManager.HandleSquatObstacleCollision();
                _activityController.MessageManager.RegisterSquatResult(false);
                _activityController.TempleMetricManager.ReportSquat(false);
            }
        }

        private void SetInstructionsVisible(bool visible, float fadeTime = 0.0f)
        {
            _instructionsVisible = visible;
            // Killing running tweens first stops an earlier fade from overriding this one.
            _instructionGroup.DOKill();
            // With the default zero fade time the change takes effect at once.
            _instructionGroup.DOFade(visible ? 1.0f : 0.0f, fadeTime);
        }

        private void UpdateSquatUI()
        {
            // Hidden instructions mean no trigger yet or a failed squat, so the arrow stops
            // updating.
            if (!_instructionsVisible) return;

            var squatValue = Input.SquatValue;

            _arrowFill.fillAmount = squatValue;

            // After a full squat the arrow is hidden, so the checks below run only until success.
            if (_isPlayerSquattingEnough) return;

            _arrowFill.fillAmount = squatValue;

            // Player is fully squatting
            if (Input.IsFullySquatting)
            {
                _isPlayerSquattingEnough = true;

                _checkMark.enabled = true;
                _arrowFill.enabled = false;
                _arrowBack.enabled = false;

                if (!Input.IsSquatLocked)
                {
                    Input.SetSquatLocked(true);
                }
            }
        }
    }
}
