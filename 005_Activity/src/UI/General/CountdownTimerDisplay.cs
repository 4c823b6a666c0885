/*
 * Shows a countdown as a whole-second number and a ring that drains once per second, driven by
 * unscaled frame time. StartCountdown sets the remaining time, turns counting on and fades the
 * canvas group in. Update then ticks down until zero, hides the display instantly and raises
 * OnCountdownComplete. StopCountdown ends the countdown early without raising the event.
 */
using System;
using DG.Tweening;
using General;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CountdownTimerDisplay : ValvotixMonoBehaviour
    {
        public event Action OnCountdownComplete = () => {};
        
        [SerializeField] private TextMeshProUGUI _timeDisplay;
        [SerializeField] private Image _ringImage;
        [SerializeField] private CanvasGroup _canvasGroupController;

        public bool CountdownActive { get; set; }

        private float _timeRemaining;
        
        private void Update()
        {
            if (!CountdownActive) return;

            // make sure we didn't just load back into scene
            if (Time.unscaledDeltaTime > 1) return;

            _timeRemaining -= Time.unscaledDeltaTime;
            
            // Rounds up, so 2.3 seconds left shows "3", and the number only reaches 0 on the final
            // frame.
            _timeDisplay.text = Mathf.CeilToInt(_timeRemaining).ToString();
            
            // set number and ring fill
            var percent = _timeRemaining - Mathf.FloorToInt(_timeRemaining);
            // The ring shows the fractional second: 2.3 remaining gives a fill of 0.3, which falls
            // to 0 and then jumps back to full at each whole second.
            _ringImage.fillAmount = percent;
            
            if (_timeRemaining > 0) return;
            
            CountdownActive = false;
            
            SetVisible(false);
            
            OnCountdownComplete?.Invoke();
        }

        public void StartCountdown(float duration)
        {
            _timeRemaining = duration;
            CountdownActive = true;
            SetVisible(true, 0.3f);
        }

        public void StopCountdown()
        {
            CountdownActive = false;
            SetVisible(false);
        }

        public void SetVisible(bool visible, float fadeDuration = 0f)
        {
            var targetAlpha = visible ? 1 : 0;
            
            if (fadeDuration > 0)
            {
                // Killing an earlier fade stops two tweens fighting over alpha, and
                // SetUpdate(true) makes the fade ignore timeScale.
                _canvasGroupController.DOKill();
                _canvasGroupController.DOFade(targetAlpha, fadeDuration).SetUpdate(true);
            }
            else
                _canvasGroupController.alpha = targetAlpha;
        }
    }
}
