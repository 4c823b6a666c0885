using General;
using UnityEngine;
using General.Attributes;
using DG.Tweening;
using Activity.General;
using General.ProgramLoader;

namespace UI.InGameUI
{
    /// <summary>
    /// Display showing time remaining and the star rating during the session. Also serves as a 
    /// catch-all for scripts that need to set the state of the entire time and score bar at once.
    /// </summary>
    public class ScoreAndTimeDisplay : ValvotixMonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private TimeBar _timeBar;

        [SerializeField]
        private ActivitySelection.ActivityDataList _activityData;

        [SerializeField]
        private FiveStarScoreDisplay _scoreDisplay;

        protected override void Awake() {
            base.Awake();

            // Starts invisible so FadeIn can reveal the bar once the session begins.
            _canvasGroup.alpha = 0;
            global::General.Configuration.ModuleType module = global::General.Globals.Singleton<ProgramManager>.Instance.CurrentModule.Type;
            // Needs ProgramManager to already hold a current module when this object wakes.
            _timeBar.SetActivityIcon(_activityData.GetDataForModule(module).ActivityIcon);
        }

        public void FadeIn() {
            // SetUpdate(true) lets the fade run while the game is paused.
            _canvasGroup.DOFade(1, 1).SetUpdate(true);
        }

        public void FadeOut() {
            _canvasGroup.DOFade(0, 1).SetUpdate(true);
        }

        public void UpdateScoreDisplay(ScoreManager scoreManager) {
            float score = scoreManager.FiveStarScore;
            _scoreDisplay.SetStarDisplay(score);
        }
    }
}
