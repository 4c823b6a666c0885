/*
 * Turns the standing and sitting toggles into a Globals.SimpleStance for the pre-activity popup
 * and raises OnChange on every toggle change. It registers AI agent actions that click the
 * matching toggle. PrepareStanceSelectors loads the saved stance for an activity. When the
 * activity cannot be done sitting, it forces standing and swaps the sitting toggle for a filler.
 * AI registrations are refreshed on enable, on each toggle change, on prepare, and whenever the
 * playing user's data changes. The user-data subscription is made in Awake and undone in
 * OnDestroy.
 */
using System;
using AIAgent;
using General;
using General.Globals;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.PreActivity
{
    public class PreActivityPopupStanceSelector : MonoBehaviour
    {
        // Note: toggles are manually hooked to this script because stuff is serialized as toggle objects,
        // so we need to convert them to this enum before raising the event.
        [SerializeField] private Toggle _standingToggle;
        [SerializeField] private Toggle _sittingToggle;

        [SerializeField] private GameObject _filler; // this is to make the horizontal layout object keep the sitting spot left empty when missing

        public event Action<Globals.SimpleStance> OnChange;

        private AIAgentCapability _aiStandingToggleCapability;
        private AIAgentCapability _aiSittingToggleCapability;
        private ActivityTileData _lastSetActivityData;

        private void Awake()
        {
            // The new value is discarded; UpdateAICapabilities rereads the toggles to work out the
            // current stance.
            _standingToggle.onValueChanged.AddListener(_ =>
            {
                OnChange?.Invoke(Globals.SimpleStance.Standing);
                UpdateAICapabilities();
            });
            _sittingToggle.onValueChanged.AddListener(_ =>
            {
                OnChange?.Invoke(Globals.SimpleStance.Sitting);
                UpdateAICapabilities();
            });
            // This subscription lasts from Awake until OnDestroy, independent of enable state.
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += HandleUserDataChanged;
        }
        private void OnDestroy()
        {
            // Unsubscribing is done only while user settings still exist.
            if (GlobalBehaviours.Global.HasUserSettings)
            {
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= HandleUserDataChanged;
            }
            if (Globals.Singleton<AIAgentManager>.Instance != null)
            {
                // Each capability is removed only while this object still owns it.
                if (_aiStandingToggleCapability != null && _aiStandingToggleCapability.IsCurrentOwner(this))
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiStandingToggleCapability);
                }
                if (_aiSittingToggleCapability != null && _aiSittingToggleCapability.IsCurrentOwner(this))
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiSittingToggleCapability);
                }
            }
        }
        private void HandleUserDataChanged()
        {
            UpdateAICapabilities();
        }

        private void OnEnable()
        {
            UpdateAICapabilities();
        }

        private void OnDisable()
        {
            // Release skips when the agent manager singleton is already gone.
            if (Globals.Singleton<AIAgentManager>.Instance == null) return;

            Globals.Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiStandingToggleCapability, this);
            Globals.Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiSittingToggleCapability, this);
        }

        public void PrepareStanceSelectors(ActivityTileData activityData)
        {
            Globals.SimpleStance savedStance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;

            // The activity data is kept so later refreshes know whether the stance may be changed.
            _lastSetActivityData = activityData;

            // Force the selection to be standing if the activity is NOT available in sitting.
            // This is because we disable the sitting selection in this case, but let's be a bit defensive.
            if (!activityData.AvailableInSitting)
            {
                savedStance = Globals.SimpleStance.Standing;
            }
            // The filler takes the hidden sitting toggle's place so the horizontal layout keeps
            // the standing toggle where it was.
            _sittingToggle.gameObject.SetActive(activityData.AvailableInSitting);
            _filler.SetActive(!activityData.AvailableInSitting);

            // Update the toggles to reflect the saved stance.
            _sittingToggle.isOn = savedStance == Globals.SimpleStance.Sitting;
            // If the saved stance is Sitting but the activity lacks sitting, both toggles come out
            // as standing on and sitting off.
            _standingToggle.isOn = savedStance == Globals.SimpleStance.Standing;

            UpdateAICapabilities();
        }

        public Globals.SimpleStance GetSelectedStance()
        {
            // Anything other than standing on counts as Sitting, including both toggles being off.
            if (!_standingToggle.isOn)
            {
                return Globals.SimpleStance.Sitting;
            }

            return Globals.SimpleStance.Standing;
        }

        private void UpdateAICapabilities()
        {
            if (!isActiveAndEnabled) return;

            // Before PrepareStanceSelectors has run, the missing activity data is treated as
            // allowing both stances.
            bool stanceToggleable = _lastSetActivityData == null || _lastSetActivityData.AvailableInSitting;
            Globals.SimpleStance currentStance = GetSelectedStance();
            bool isStanding = currentStance == Globals.SimpleStance.Standing;

            string stanceName = isStanding ? "Standing" : "Sitting";

            // While standing on a sitting-capable activity, only set_stance_sitting is enabled;
            // when sitting is unavailable both actions are disabled.
            _aiStandingToggleCapability = ClaimStanceTool("set_stance_standing", Globals.SimpleStance.Standing, _standingToggle,
                stanceToggleable && !isStanding, stanceName);
            _aiSittingToggleCapability = ClaimStanceTool("set_stance_sitting", Globals.SimpleStance.Sitting, _sittingToggle,
                stanceToggleable && isStanding, stanceName);
        }

        private AIAgentCapability ClaimStanceTool(string actionKey, Globals.SimpleStance target, Toggle toggle, bool enabled, string currentStanceName)
        {
            // The hint names the target and current stance, such as stance to Sitting while set to
            // Standing. The callback clicks the toggle only if it is off and interactable.
            var cap = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(actionKey,
                $"Changes THIS activity's stance to {target}. The popup is currently set to {currentStanceName}. This is the activity's own setting, not the user's saved default.",
                _ => { if (!toggle.isOn && toggle.interactable) toggle.OnPointerClick(new PointerEventData(null)); },
                this);
            if (cap != null) cap.Enabled = enabled;
            return cap;
        }
    }
}
