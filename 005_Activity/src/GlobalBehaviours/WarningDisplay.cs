/*
 * Runs a cancellable countdown that fires OnCountDownComplete when the time runs out, or
 * OnCountdownCancel when the child button is clicked. The remaining time is shown in a debug text
 * that is visible only while the debug info mode is on. The coroutine handle is shared between
 * StartCountdown and the click handler so a click can stop the countdown.
 */
using System;
using System.Collections;
using System.Text;
using General;
using General.Attributes;
using General.Debugging;
using General.Globals;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    public class WarningDisplay : ValvotixMonoBehaviour
    {
        [SerializeField] private Text _debugText;

        /// <summary>
        /// Filled by the GetComponent attribute, searching this object and its children, presumably
        /// during base.Awake, since Awake uses it right after.
        /// </summary>
        [GetComponent(Mode = GetComponentMode.IncludeChildren)]
        private Button _button;

        private Coroutine _countdownCoroutine;

        protected override void Awake()
        {
            base.Awake();

            _button.onClick.AddListener(OnButtonClicked);
        }

        /// <summary>
        /// Clicking stops the countdown and invokes the cancel event.
        /// </summary>
        private void OnButtonClicked()
        {
            if (_countdownCoroutine != null)
            {
                StopCoroutine(_countdownCoroutine);
                _countdownCoroutine = null;
            }
            OnCountdownCancel();
        }

        private IEnumerator CountDown(float time)
        {
            // The loop continues while the remaining time is zero or more, so completion fires on
            // the first frame it goes negative. For example, 5 s at 60 fps takes about 301 frames.
            while (time >= 0)
            {
                // Unscaled time keeps the countdown running even when the game time scale is
                // paused.
                time -= Time.unscaledDeltaTime;
                _debugText.text = $"[Debug] Time Remaining: {time:F1}";
                // Visibility is checked every frame, so toggling info mode takes effect
                // mid-countdown.
                _debugText.gameObject.SetActive(Singleton<GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode);

                yield return null;
            }

            OnCountDownComplete();
        }

        public void StartCountdown(float seconds)
        {
            Debug.Log(new StringBuilder()
                .AppendFormat("[WarningDisplay] Start countdown {0}s. ", seconds)
                .AppendFormat("InstanceID: {0}", GetInstanceID()));

            if (_countdownCoroutine != null)
            {
                Debug.LogWarning("[WarningDisplay] StartCountdown called while coroutine already running");
            }
            // If a countdown is already running, it is only warned about; a new coroutine starts
            // and its handle replaces the stored one.
            _countdownCoroutine = StartCoroutine(CountDown(seconds));
        }
        /// <summary>
        /// Both events start with a logging handler, so Invoke is never made on a null delegate.
        /// </summary>
        public event Action OnCountDownComplete = () => Debug.Log("[WarningDisplay] Shutdown complete");
        public event Action OnCountdownCancel = () => Debug.Log("[WarningDisplay] Shutdown cancelled");
    }
}
