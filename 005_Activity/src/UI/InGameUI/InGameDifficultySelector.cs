/*
 * Lets a clinician step the challenge level of the running activity between 1 and 10 and then
 * apply it. Start reads the current level from the activity controller's ActivityLevel and throws
 * if none exists yet. The confirm button is shown only while the chosen value differs from the
 * applied one. Confirming stores the new level for the current module, finishes the activity as
 * partial, saves results and refreshes the scene.
 */
using Activity;
using General.Attributes;
using General.Configuration;
using General.Globals;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Activity.Configs;
using General.ProgramLoader;
using Metrics;
using SceneControllers;
using General.ChallengeLevel;
using Globals = General.Globals;

namespace UI.InGameUI
{
    public class InGameDifficultySelector : ActivityUIComponent
    {
        [FindInScene]
        private BaseActivityController _activityController;

        [SerializeField]
        private TextMeshProUGUI _difficultyDisplay;

        [SerializeField]
        private Button _increaseDifficultyButton;

        [SerializeField]
        private Button _decreaseDifficultyButton;

        [SerializeField]
        private Button _confirmButton;

        private ActivityLevel _activityLevel;

        /// <summary>
        /// The first field is the level in effect when this view started, and the second is the
        /// value currently shown. They differ only while an unconfirmed change is pending.
        /// </summary>
        private int _currentSetDifficulty;
        private int _currentSelectedDifficulty;

        private const int MinDifficulty = 1;
        private const int MaxDifficulty = 10;

        protected override void Start()
        {
            base.Start();
            _increaseDifficultyButton.onClick.AddListener(IncreaseDifficulty);
            _decreaseDifficultyButton.onClick.AddListener(DecreaseDifficulty);
            _confirmButton.onClick.AddListener(Confirm);

            _activityLevel = _activityController.ActivityLevel;

            if (_activityLevel == null)
            {
                throw new Exception("No activity level found. Has it been created yet?");
            }

            _currentSetDifficulty = _activityLevel.GetDifficultyLevel();
            _currentSelectedDifficulty = _currentSetDifficulty;
            _difficultyDisplay.text = _currentSelectedDifficulty.ToString();
            SetConfirmButtonVisible(false, 0f);
        }

        private void IncreaseDifficulty()
        {
            _currentSelectedDifficulty = Mathf.Clamp(_currentSelectedDifficulty + 1, MinDifficulty, MaxDifficulty);
            _difficultyDisplay.text = _currentSelectedDifficulty.ToString();
            SetConfirmButtonVisible(_currentSelectedDifficulty != _currentSetDifficulty);
        }

        private void DecreaseDifficulty()
        {
            _currentSelectedDifficulty = Mathf.Clamp(_currentSelectedDifficulty - 1, MinDifficulty, MaxDifficulty);
            _difficultyDisplay.text = _currentSelectedDifficulty.ToString();
            SetConfirmButtonVisible(_currentSelectedDifficulty != _currentSetDifficulty);
        }

        private void SetConfirmButtonVisible(bool visible, float duration = 0.15f)
        {
            // The button's interactable flag doubles as its visible state, so repeated calls with
            // the same value don't restart the tween.
            if(_confirmButton.interactable == visible)
            {
                return;
            }

            _confirmButton.interactable = visible;
            // Hiding squashes the button to zero width rather than deactivating it; the y scale
            // stays at 1.
            var xScale = visible ? 1 : 0;
            var targetScale = new Vector2(xScale, 1);
            var rt = _confirmButton.transform as RectTransform;

            // Killing any running tween first stops a quick show-then-hide from fighting over the
            // scale. SetUpdate(true) makes the animation run independently of Time.timeScale.
            rt.DOKill();
            rt.DOScale(targetScale, duration).SetUpdate(true).SetEase(Ease.InOutSine);  
        }

        private void Confirm()
        {
            // An unchanged level is not applied.
            if (_currentSelectedDifficulty == _currentSetDifficulty)
            {
                return;
            }

            var mod = Globals.Singleton<ProgramManager>.Instance.CurrentModule.Type;
            // The selected level is stored first, then the activity is finished, its results are
            // saved with an invalid RPE value, and the scene is refreshed.
            SingletonC<ChallengeLevelManager>.Instance.SetSelectedLevel(mod, _currentSelectedDifficulty, UserType.Clinician);
            _activityController.DoFinishActivityActions(ResultType.IsPartial, true);
            _activityController.SaveResults(RPEValue.InvalidRPE);
            Globals.Singleton<SceneFlowManager>.Instance.RefreshScene(true);
        }
    }
}
