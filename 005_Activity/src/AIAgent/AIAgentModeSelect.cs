/*
 * Form toggle that mirrors and sets the AI agent mode: it resyncs when the manager reports a mode
 * change or the field is enabled, and turns a user toggle into a voice-on request or a switch to
 * Off.
 */
using GlobalBehaviours;
using General.Globals;
using UnityEngine;
using UnityEngine.UI;
using UI.Form;
using AIAgent;

namespace AIAgent
{
    public class AIAgentModeSelect : FormField
    {
        [SerializeField] private Toggle _agentModeToggle;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed in Awake, not OnEnable, so mode changes still reach this field while it
            // is hidden; removed only in OnDestroy.
            Singleton<AIAgentManager>.Instance.CurrentAIModeChanged += UpdateValues;
        }

        protected void OnEnable() {
            UpdateValues();

            _agentModeToggle.onValueChanged.AddListener(SetAgentEnabled);
        }

        protected void OnDisable() {
            _agentModeToggle.onValueChanged.RemoveListener(SetAgentEnabled);
        }

        private void OnDestroy()
        {
            if (Singleton<AIAgentManager>.Instance != null)
                Singleton<AIAgentManager>.Instance.CurrentAIModeChanged -= UpdateValues;
        }

        private void UpdateValues() {
            gameObject.SetActive(AIAgentManager.IsBackendAIConfigured); // Hide this feature if the backend AI doesn't exist

            if (!AIAgentManager.IsBackendAIConfigured) return;
            
            // Without notify, so syncing never re-enters SetAgentEnabled; any mode other than Off
            // counts as on.
            _agentModeToggle.SetIsOnWithoutNotify(Singleton<AIAgentManager>.Instance.CurrentAIMode != OBTENEX.Portal.Lib.AIFeaturePreference.Off);
        }

        private void SetAgentEnabled(bool enabled) {
            if (enabled) {
                // UpdateValues is the callback, letting the toggle be resynced to whatever mode
                // results.
                Singleton<GlobalButtonSet>.Instance.AIIntroPopups.TurnVoiceOn(UpdateValues);
            } else  {
                Singleton<AIAgentManager>.Instance.CurrentAIMode = OBTENEX.Portal.Lib.AIFeaturePreference.Off;
            }
        }
        
        public override bool Validate() => true;
    }
}
