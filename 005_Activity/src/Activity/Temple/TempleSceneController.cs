/*
 * Coordinates the Temple scene. Awake builds the state machine and sets camera priorities.
 * PrepareScene spawns the first level, reports progress and then sets Prepared, which
 * TempleInitialCamera waits for. Update advances the state machine every frame. Puzzle events
 * switch hand input off when a puzzle is solved and move to the block-lift state when it finishes.
 * Public methods let other code choose states, and EnableNoPuzzleMode places a finish line and
 * runs the timed escape sequence.
 */
using System;
using System.Collections;
using Activity.Temple.State;
using UnityEngine;
using Cinemachine;
using General.Avatars;
using General.Save;
using Activity.General;
using Activity.General.Sound;
using Activity.SlalomEasy;
using I2.Loc;
using UI.InGameUI;
using UnityEngine.Serialization;

namespace Activity.Temple {
    public class TempleSceneController : MonoBehaviour {
        [SerializeField]
        private TempleActivityController _activityController;

        [SerializeField]
        private TemplePlayerController _playerController;
        public TemplePlayerController Player => _playerController;

        [SerializeField]
        private CinemachineVirtualCamera _playerCam;
        [SerializeField]
        private CinemachineVirtualCamera _puzzleCam;
        public CinemachineVirtualCamera PuzzleCam => _puzzleCam;

        [SerializeField]
        private PuzzleController _puzzleController;
        public PuzzleController PuzzleController => _puzzleController;

        [SerializeField]
        private TempleLevelGenerator _levelGenerator;
        public TempleLevelGenerator LevelGenerator => _levelGenerator;

        public UserSaveData.TempleSaveData SaveData => GlobalBehaviours.Global.SyncedUserSaveData.Data.Temple;

        [SerializeField]
        private AudioPromptsQueue _audioPrompts;
        public AudioPromptsQueue AudioPrompts => _audioPrompts;

        [SerializeField]
        private StarPopupManager _starPopupManager;
        public StarPopupManager StarPopupManager => _starPopupManager;

        [SerializeField]
        private TempleMusicPlayer _musicPlayer;

        /// <summary>
        /// This is false until PrepareScene completes, and TempleInitialCamera holds the intro back
        /// until then.
        /// </summary>
        public bool Prepared { get; private set; } = false;

        public Transform NextPuzzle { get; private set; }
        
        private TempleStateMachine _stateMachine;
        /// <summary>
        /// The cast assumes every state the machine holds is a TempleState.
        /// </summary>
        public TempleState CurrentState => (TempleState) _stateMachine.CurrentState;

        public const int PlayerCamPriority = 10;
        /// <summary>
        /// The puzzle camera has the higher priority, so it takes over from the player camera
        /// whenever it is enabled. It starts disabled.
        /// </summary>
        private const int PuzzleCamPriority = 11;

        private void Awake() {
            _stateMachine = new TempleStateMachine(this);
            
            _playerCam.Priority = PlayerCamPriority;
            _puzzleCam.Priority = PuzzleCamPriority;
            
            _puzzleCam.enabled = false;
        }

        public IEnumerator PrepareScene(Action<float, bool> progressCallback) {
            // Progress is reported at 0, 0.5 and 1, and the completion flag is true only in the
            // last call.
            progressCallback?.Invoke(0f, false);
            yield return _levelGenerator.SpawnFirstLevel();

            progressCallback?.Invoke(0.5f, false);

            // Marking the previous state invalid makes Cinemachine place the camera directly
            // rather than damping from where it was before the level spawned. The frame that
            // follows lets it settle before completion is reported.
            _playerCam.PreviousStateIsValid = false;
            yield return null;
            progressCallback?.Invoke(1f, true);
            Prepared = true;
        }

        private void OnEnable() {
            // The subscriptions are paired with OnDisable, so a disabled controller reacts to no
            // puzzle events.
            _puzzleController.OnSolved += HandlePuzzleSolved;
            _puzzleController.OnFinished += HandlePuzzleFinished;
        }

        private void OnDisable() {
            _puzzleController.OnSolved -= HandlePuzzleSolved;
            _puzzleController.OnFinished -= HandlePuzzleFinished;
        }

        private void Update() {
            _stateMachine.Update();
        }

        public void StartStateMachine() {
            _stateMachine.Start();
        }

        private void HandlePuzzleSolved(PuzzleController.PuzzleInfo _) {
            _playerController.Input.SetHandsInputActive(false);
        }

        private void HandlePuzzleFinished(PuzzleController.PuzzleInfo puzzleInfo) {
            _stateMachine.SetState(_stateMachine.BlockLiftState);
        }

        public void ApproachPuzzle(Transform puzzle) {
            // The target puzzle is stored before the state change, so the slowing state can read
            // it from NextPuzzle.
            NextPuzzle = puzzle;
            _stateMachine.SetState(_stateMachine.SlowingState);
        }

        public void SetMovingState() {
            _stateMachine.SetState(_stateMachine.MovingState);
        }

        public void SetBlockLiftState() {
            _stateMachine.SetState(_stateMachine.BlockLiftState);
        }

        public void SetPuzzleState() {
            _stateMachine.SetState(_stateMachine.PuzzleState);
        }

        public void EnableNoPuzzleMode(float secondsUntilEnd, TemplePuzzleObject currentPuzzle) {
            _levelGenerator.EnableNoPuzzleMode(currentPuzzle);

            // The finish line is placed by the distance covered at top speed. Example: 7.5 units
            // per second for 20 seconds puts it 150 units ahead.
            var distanceToLevelEnd = Player.MaxForwardSpeed * secondsUntilEnd;
            _levelGenerator.PlaceFinishLine(distanceToLevelEnd);

            StartCoroutine(BeginEscapeSequence());
        }

        /// <summary>
        /// Timeline: messages are paused and the music starts its 1.5-second fade. At 3 seconds the
        /// escape clip begins, the end particles switch on and the escape message shows. At 13
        /// seconds messages resume.
        /// </summary>
        private IEnumerator BeginEscapeSequence() {
            _activityController.MessageManager.SetMessagesPaused(true);
            _musicPlayer.SwapToEscapeMusic(1.5f, 3f);

            yield return new WaitForSeconds(3f);

            _playerController.EndGameParticles.SetEndOfGameParticlesActive(true);
            _activityController.MessageManager.ShowMessageImmediately(new InGameMessage(LocalizationManager.GetTranslation("Temple/Escape"), false, false, 5f));

            yield return new WaitForSeconds(10f);

            _activityController.MessageManager.SetMessagesPaused(false);
        }
    }
}
