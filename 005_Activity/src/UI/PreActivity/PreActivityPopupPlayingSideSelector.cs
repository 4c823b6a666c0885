/*
 * Turns three arm toggles into a Globals.Side and raises OnChange when one of them turns on. It
 * also registers three AI agent actions, each of which clicks its matching toggle.
 * PrepareSideSelectors loads the saved side from the playing user's settings. Every change, enable
 * or prepare re-registers the actions, with hint text naming the current side, and disables the
 * action for the side already chosen. OnDisable releases the actions, and OnDestroy removes only
 * those this object still owns.
 */
using System;
using AIAgent;
using General;
using General.Globals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.PreActivity
{
    public class PreActivityPopupPlayingSideSelector : MonoBehaviour
    {
        // Note: stuff is serialized as toggle objects, so we need to convert them to sides.
        [SerializeField] private Toggle _bothArmsToggle;
        [SerializeField] private Toggle _leftOnlyToggle;
        [SerializeField] private Toggle _rightOnlyToggle;

        public event Action<Globals.Side> OnChange;

        private AIAgentCapability _aiBothArmsCapability;
        private AIAgentCapability _aiLeftArmCapability;
        private AIAgentCapability _aiRightArmCapability;

        private void Awake()
        {
            // The side is bound into each listener, so HandleToggleChanged only needs to know
            // whether that toggle turned on.
            _bothArmsToggle.onValueChanged.AddListener(isOn => HandleToggleChanged(isOn, Globals.Side.Both));
            _leftOnlyToggle.onValueChanged.AddListener(isOn => HandleToggleChanged(isOn, Globals.Side.Left));
            _rightOnlyToggle.onValueChanged.AddListener(isOn => HandleToggleChanged(isOn, Globals.Side.Right));
        }

        private void OnEnable()
        {
            UpdateAICapabilities();
        }

        private void OnDisable()
        {
            // The agent manager singleton can already be gone at shutdown, so release is skipped
            // then.
            if (Globals.Singleton<AIAgentManager>.Instance == null) return;

            Globals.Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiBothArmsCapability, this);
            Globals.Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiLeftArmCapability, this);
            Globals.Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiRightArmCapability, this);
        }

        private void OnDestroy()
        {
            if (Globals.Singleton<AIAgentManager>.Instance == null) return;

            RemoveIfOwned(_aiBothArmsCapability);
            RemoveIfOwned(_aiLeftArmCapability);
            RemoveIfOwned(_aiRightArmCapability);
        }

        private void RemoveIfOwned(AIAgentCapability capability)
        {
            // Removal happens only while this object is the current owner, so a capability now
            // owned by something else is left in place.
            if (capability != null && capability.IsCurrentOwner(this))
            {
                Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(capability);
            }
        }

        private void HandleToggleChanged(bool isOn, Globals.Side side)
        {
            // Switching inside a toggle group also fires the old toggle with false, so off events
            // are dropped and one switch raises OnChange once.
            if (!isOn) return;

            OnChange?.Invoke(side);
            UpdateAICapabilities();
        }

        public void PrepareSideSelectors()
        {
            Globals.Side savedSide = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedPlayingSide;

            // A saved side of Left turns on only the left toggle and turns the others off.
            _bothArmsToggle.isOn = savedSide == Globals.Side.Both;
            _leftOnlyToggle.isOn = savedSide == Globals.Side.Left;
            _rightOnlyToggle.isOn = savedSide == Globals.Side.Right;

            UpdateAICapabilities();
        }

        public Globals.Side GetSelectedPlaySide()
        {
            // Left wins over Right, and Both is also returned when no toggle is on.
            if (_leftOnlyToggle.isOn) return Globals.Side.Left;
            if (_rightOnlyToggle.isOn) return Globals.Side.Right;
            return Globals.Side.Both;
        }

        private void UpdateAICapabilities()
        {
            // The isActiveAndEnabled check means calls made while the object is inactive register
            // nothing; OnEnable registers later.
            if (!isActiveAndEnabled || Globals.Singleton<AIAgentManager>.Instance == null) return;

            Globals.Side currentSide = GetSelectedPlaySide();
            // The current side name is written into every hint, so the hints are rebuilt on each
            // update.
            string sideName = currentSide == Globals.Side.Both ? "Both" : currentSide == Globals.Side.Left ? "Left" : "Right";

            _aiBothArmsCapability = ClaimArmTool("set_both_arms", Globals.Side.Both, _bothArmsToggle, currentSide,
                "Changes to Both arms. User ALREADY has " + sideName + " set. Only call if user explicitly asks for both arms.");
            _aiLeftArmCapability = ClaimArmTool("set_left_arm", Globals.Side.Left, _leftOnlyToggle, currentSide,
                "Changes to Left arm only. User ALREADY has " + sideName + " set. Only call if user explicitly asks for left arm only.");
            _aiRightArmCapability = ClaimArmTool("set_right_arm", Globals.Side.Right, _rightOnlyToggle, currentSide,
                "Changes to Right arm only. User ALREADY has " + sideName + " set. Only call if user explicitly asks for right arm only.");
        }

        private AIAgentCapability ClaimArmTool(string actionKey, Globals.Side target, Toggle toggle, Globals.Side currentSide, string hint)
        {
            // The callback clicks the toggle through OnPointerClick, which runs the normal toggle
            // and group logic. It does nothing if the toggle is already on or not interactable.
            var cap = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(actionKey, hint,
                _ => { if (!toggle.isOn && toggle.interactable) toggle.OnPointerClick(new PointerEventData(null)); },
                this);
            // With currentSide Left, set_left_arm is disabled while set_both_arms and
            // set_right_arm stay enabled; a null capability is returned unchanged.
            if (cap != null) cap.Enabled = target != currentSide;
            return cap;
        }
    }
}
