/*
 * Runs the end-of-activity presentation as a fixed sequence: score screen, exercise summary, then
 * the mountain progress screen when mountains are queued, then a finished state. Each child screen
 * raises a finish event, and all three events lead back to GoToNextStep, which reads the current
 * state to pick the next screen and records the new state before showing it. The first mountain's
 * visual is preloaded when the flow begins. IsFinished reports when the sequence has reached its
 * end.
 */
using DG.Tweening;
using General.Globals;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.General.EndOfGameUI
{
    public class EndOfGameUI : ActivityUIComponent
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private ScoreScreen _scoreScreen;
        [SerializeField] private ExerciseSummary _summary;
        [SerializeField] private GameImageBackground _gameImage;

        [SerializeField] private EndOfGameMountainUI _endOfGameMountainUI;

        /// <summary>
        /// States only move forward, one step per GoToNextStep call; Finished has no case there, so
        /// later finish events change nothing.
        /// </summary>
        private enum States
        {
            None,
            Score,
            Summary,
            Mountain,
            Finished
        }

        private States _state = States.None;
        private const float GameImageAlpha = 0.45f;

        public GameImageBackground GameImage => _gameImage;
        public EndOfGameMountainUI MountainUI => _endOfGameMountainUI;

        public bool IsFinished => _state == States.Finished;

        protected override void Awake()
        {
            base.Awake();

            _scoreScreen.OnScoreScreenFinished += GoToNextStep;
            _summary.OnSummaryFinished += GoToNextStep;

            // Any OnFinished from the mountain UI while in the Mountain state ends the flow,
            // whether it comes after a non-summit climb or from the continue button.
            _endOfGameMountainUI.OnFinished += GoToNextStep;

            HideAll();
        }

        public void ShowEndOfGameFlow()
        {
            BeginDisplayContent();
        }

        private void BeginDisplayContent()
        {
            _canvasGroup.DOFade(1f, 0.5f).SetUpdate(isIndependentUpdate: true);
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;

            // Runs before the score screen so the first mountain can spawn hidden during the score
            // and summary; it also creates the in-scene mountain that ShowMountainProgress reads.
            _endOfGameMountainUI.PreloadFirstMountain();
            // With _state at None, this first call opens the score screen.
            GoToNextStep();
        }

        // <summary>
        // Wrapper to go to the next step in display flow
        // </summary>
        private void GoToNextStep()
        {
            // Move flow state
            Debug.Log($"[EndOfGame] GoToNextStep {_state}");
            switch (_state)
            {
                case States.None:
                    ShowScoreScreen();
                    break;
                case States.Score:
                    ShowSummary();
                    break;
                case States.Summary:
                    // Goes straight to Finished when no mountains were set, so the mountain screen
                    // never opens empty.
                    if (_endOfGameMountainUI.ShouldShowMountainScreen)
                    {
                        ShowMountainScreen();
                    }
                    else
                    {
                        Finish();
                    }

                    break;
                case States.Mountain:
                    Finish();
                    break;
            }
        }

        private void ShowScoreScreen()
        {
            _state = States.Score;
            _scoreScreen.ShowScoreUI();
        }

        private void ShowSummary()
        {
            _state = States.Summary;
            _summary.ShowSummaryUI();
        }

        private void ShowMountainScreen()
        {
            _state = States.Mountain;
            _endOfGameMountainUI.ShowMountainProgress();
        }

        private void Finish()
        {
            _state = States.Finished;
        }

        /// <summary>
        /// Everything starts transparent and non-blocking until BeginDisplayContent fades this
        /// canvas in.
        /// </summary>
        private void HideAll()
        {
            _gameImage.HideGameImage(0);
            _canvasGroup.alpha = 0f;
            _canvasGroup.blocksRaycasts = false;

            _summary.HideUI();
            _scoreScreen.HideUI();
            _endOfGameMountainUI.HideUI();
        }

        /// <summary>
        /// Hides the child screens instantly but leaves _state and this canvas group unchanged.
        /// </summary>
        public void Kill()
        {
            _summary.HideUI();
            _scoreScreen.HideUI();
            _endOfGameMountainUI.HideUI();
        }
    }
}
