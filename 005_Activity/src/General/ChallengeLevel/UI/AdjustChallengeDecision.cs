/*
 * Drives a slide-in panel that first asks whether to raise or lower the challenge and then
 * confirms the change. SetArrowState colours and rotates an arrow to show the direction. SetText
 * and SetNewLevelUnlockedText switch the localized message by term key, and the completed and
 * unlocked states hide the yes/no buttons. SetVisible slides the panel horizontally on or off
 * screen. Callers wire their own handlers through the exposed Yes and No buttons.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace General.ChallengeLevel.UI
{
    public class AdjustChallengeDecision:MonoBehaviour
    {
        [SerializeField]
        private Image _arrowImage;

        [SerializeField]
        private Color _increaseChallengeColor = Color.yellow;
        
        [SerializeField]
        private Color _decreaseChallengeColor = Color.blue;
        
        /// <summary>
        /// Localization term keys; they are assigned to the Localize component's Term, which looks
        /// up the displayed text.
        /// </summary>
        private const string IncreaseDifficultyQuestion = "Progression/ChallengeLevel/IncreaseChallenge";
        private const string IncreaseDifficultyComplete = "Progression/ChallengeLevel/IncreaseChallengeComplete";
        private const string DecreaseDifficultyQuestion = "Progression/ChallengeLevel/DecreaseChallenge";
        private const string DecreaseDifficultyComplete = "Progression/ChallengeLevel/DecreaseChallengeComplete";
        private const string NewLevelUnlocked = "Progression/ChallengeLevel/LevelUnlocked";

        [SerializeField]
        private GameObject _gotItText;

        [SerializeField]
        private Localize _mainTextLocalize;

        [SerializeField] 
        private GameObject _buttonsRoot;
        
        [SerializeField] 
        private Button _noButton;
        public Button NoButton => _noButton;
        
        [SerializeField] 
        private Button _yesButton;
        public Button YesButton => _yesButton;

        private void Awake()
        {
            // The panel starts in its question state, with buttons shown and the confirmation text
            // hidden.
            _gotItText.gameObject.SetActive(false);
            SetButtonsVisible(true);
        }

        public void SetArrowState(bool increaseDifficulty)
        {
            // The arrow rotates about Z: +90 points it one way for an increase and -90 the
            // opposite way for a decrease.
            int angle = increaseDifficulty ? 90 : -90;
            _arrowImage.color = increaseDifficulty ? _increaseChallengeColor : _decreaseChallengeColor;
            _arrowImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        public void SetText(bool increaseDifficulty, bool completed)
        {
            string key;
            if (completed)
            {
                _gotItText.gameObject.SetActive(true);
                key = increaseDifficulty ? IncreaseDifficultyComplete : DecreaseDifficultyComplete;
                // After completion the buttons stay hidden until SetButtonsVisible(true) is called
                // again.
                SetButtonsVisible(false);
            }
            else
            {
                key = increaseDifficulty ? IncreaseDifficultyQuestion : DecreaseDifficultyQuestion;
            }

            _mainTextLocalize.Term = key;
        }

        public void SetNewLevelUnlockedText()
        {
            _mainTextLocalize.Term = NewLevelUnlocked;
            SetButtonsVisible(false);
        }

        public void SetButtonsVisible(bool visible)
        {
            _buttonsRoot.gameObject.SetActive(visible);
        }

        public void SetVisible(bool visible, float duration, out Ease ease)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // When hidden, the anchored x is set to the panel's own width, which pushes it
            // sideways by its full size; when visible, x is 0.
            float distance = visible ? 0 : rectTransform.rect.width;
            ease = visible ? Ease.OutSine : Ease.InSine;
            // Stops any running tween on this transform, so quick show/hide calls don't fight each
            // other.
            rectTransform.DOKill();
            // SetUpdate(true) runs the tween on unscaled time, so the panel still moves while
            // Time.timeScale is 0. The chosen ease goes back to the caller through the out
            // parameter.
            rectTransform.DOAnchorPos(new Vector2(distance, 0), duration).SetEase(ease).SetUpdate(true);
        }
    }
}
