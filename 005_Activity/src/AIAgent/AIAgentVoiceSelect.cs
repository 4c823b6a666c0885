/*
 * Keeps a voice dropdown in step with the manager's current voice: it shows the manager's value
 * and writes the user's choice back. Manager changes are followed for the object's whole life,
 * while the dropdown listener is attached only while enabled.
 */
namespace AIAgent
{
    using General.Globals;
    using System.Collections;
    using TMPro;
    using UI.Form;
    using UnityEngine;

    public class AIAgentVoiceSelect : FormField
    {
        [SerializeField] private TMP_Dropdown _agentVoiceDropdown;

        protected override void Awake()
        {
            base.Awake();
            Singleton<AIAgentManager>.Instance.CurrentAIModeChanged += UpdateValues;
        }

        protected void OnEnable()
        {
            StartCoroutine(InitializeNextFrame());
            _agentVoiceDropdown.onValueChanged.AddListener(SetAIAgentVoice);
        }

        private IEnumerator InitializeNextFrame()
        {
            // The refresh waits one frame after enabling before reading the manager's voice.
            yield return null;
            UpdateValues();
        }

        protected void OnDisable()
        {
            _agentVoiceDropdown.onValueChanged.RemoveListener(SetAIAgentVoice);
        }

        private void OnDestroy()
        {
            if (Singleton<AIAgentManager>.Instance != null)
                Singleton<AIAgentManager>.Instance.CurrentAIModeChanged -= UpdateValues;
        }

        private void UpdateValues()
        {
            // SetValueWithoutNotify keeps this refresh from firing SetAIAgentVoice and writing the
            // value straight back.
            _agentVoiceDropdown.SetValueWithoutNotify((int)Singleton<AIAgentManager>.Instance.CurrentAIVoice);
            _agentVoiceDropdown.RefreshShownValue();
        }

        private void SetAIAgentVoice(int arg0)
        {
            // The option index is cast directly to AIAgentVoices, so option order must match the
            // enum values; index 1 becomes (AIAgentVoices)1.
            Singleton<AIAgentManager>.Instance.CurrentAIVoice = (AIAgentVoices)arg0;
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
