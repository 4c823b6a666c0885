using System;
using Activity.Configs;
using AIAgent;
using General.ChallengeLevel;
using General.ChallengeLevel.UI;
using General.Configuration;
using General.ProgramLoader;
using UnityEngine;
using Globals = General.Globals;

namespace General
{
    /// <summary>
    /// Asks how hard the round felt after it ends. A rating is handed on through OnRPESelected;
    /// an easy or hard rating then offers one step up or down in the challenge level, and the quiz
    /// is ready to continue once that offer, or the neutral feedback, is done.
    /// </summary>
    public class RPEQuiz : global::Activity.ActivityUIComponent
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private AdjustChallengeScreen _adjustChallengeScreen;
        [SerializeField] private GameObject _neutralFeedback;

        public event Action<RPEValue> OnRPESelected;

        public bool ReadyToContinue { get; private set; }

        private bool _aiActive;
        private bool _rated;

        /// <summary>
        /// Shows the rating; a partial round is rated the same way as a finished one.
        /// </summary>
        public void BeginQuiz(bool isPartial)
        {
            ReadyToContinue = false;
            _rated = false;
            SetVisible(true);

            if (AIAgentManager.IsAgentActive)
            {
                Globals.Singleton<AIAgentManager>.Instance.HandleRPEScreenOpened();
                _aiActive = true;
            }
        }

        /// <summary>
        /// Called by the rating buttons. Only the first rating of a quiz counts.
        /// </summary>
        public void SelectRPE(RPEValue rpe)
        {
            if (_rated) return;
            _rated = true;

            OnRPESelected?.Invoke(rpe);

            int adjustment = new ActivityLevelAdjustmentAlgorithm().GetLevelAdjustment(rpe);
            ModuleType moduleType = Globals.Singleton<ProgramManager>.Instance.CurrentModule.Type;
            var challengeLevel = SingletonC<ChallengeLevelManager>.Instance.GetChallengeLevelForModule(moduleType);
            bool increase = adjustment > 0;

            if (adjustment != 0 && _adjustChallengeScreen != null &&
                _adjustChallengeScreen.CanAdjustChallengeLevel(increase, challengeLevel))
            {
                DeactivateAI();
                _adjustChallengeScreen.SetUp(increase, challengeLevel);
                _adjustChallengeScreen.SetVisible(true, .5f);
                return;
            }

            ShowNeutralFeedback();
            ReportChallengeLevelFinished();
        }

        /// <summary>
        /// Leaves the quiz without a rating.
        /// </summary>
        public void ForceSkipRPE()
        {
            _rated = true;
            ReportChallengeLevelFinished();
        }

        public void DeactivateAI()
        {
            if (!_aiActive) return;
            _aiActive = false;
            Globals.Singleton<AIAgentManager>.Instance?.HandleRPEScreenClosed();
        }

        public void ReportChallengeLevelFinished()
        {
            DeactivateAI();
            ReadyToContinue = true;
        }

        public void ShowNeutralFeedback()
        {
            if (_neutralFeedback != null)
            {
                _neutralFeedback.SetActive(true);
            }
        }

        private void SetVisible(bool visible)
        {
            if (_canvasGroup == null) return;
            _canvasGroup.alpha = visible ? 1f : 0f;
            _canvasGroup.blocksRaycasts = visible;
            _canvasGroup.interactable = visible;
        }
    }
}
