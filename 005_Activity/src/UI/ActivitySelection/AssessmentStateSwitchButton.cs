/*
 * Debug button whose visibility follows the debug helper's info mode and whose label shows which
 * way the assessment state will flip. Clicks are forwarded through OnClick.
 */
using General;
using General.Globals;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.ActivitySelection
{
    public class AssessmentStateSwitchButton : ValvotixMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Button _button;

        public event Action OnClick = () => { };

        private DebugHelper DebugHelper => Singleton<GlobalBehaviour>.Instance.DebugHelper;

        protected override void Start()
        {
            base.Start();

            _button.onClick.AddListener(OnButtonClick);

            DebugHelper.OnEnableInfoModeChanged += OnEnableInfoModeChanged;

            // Applies the current mode now rather than waiting for a change event.
            OnEnableInfoModeChanged(DebugHelper.EnableInfoMode);
        }

        private void OnDestroy()
        {
            // The global singleton may already be gone during shutdown, so the handler is removed
            // only while it exists.
            if (Singleton<GlobalBehaviour>.Instance != null)
            {
                DebugHelper.OnEnableInfoModeChanged -= OnEnableInfoModeChanged;
            }
        }

        private void OnEnableInfoModeChanged(bool enableInfoMode)
        {
            // Deactivates the whole object, not just the button, when info mode is off.
            gameObject.SetActive(enableInfoMode);
        }

        private void OnButtonClick()
        {
            OnClick();
        }

        public void SetIsComplete(bool isComplete)
        {
            _text.text = isComplete ? "Show Assessment + Reset Welcome & Tutorial" : "Skip Assessment + Welcome";
        }
    }
}
