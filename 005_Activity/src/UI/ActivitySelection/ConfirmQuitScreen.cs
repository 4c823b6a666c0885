/*
 * Modal that confirms quitting the app by button or voice. Yes starts a coroutine that swaps the
 * dialog for a quitting display and, one frame later, asks the scene flow manager to quit. No or a
 * voice cancel closes the modal. While it is enabled, an AI screen prompt offers confirm and
 * cancel actions without listening afterwards, and it is cleaned up on disable.
 */
using System.Collections.Generic;
using UI.General;
using UI.General.Modal;
using General;
using General.Globals;
using SceneControllers;
using System.Collections;
using UnityEngine;
using AIAgent;

namespace UI.ActivitySelection
{
    public class ConfirmQuitScreen : Modal
    {
        [SerializeField] DialogBox _dialogBox;
        [SerializeField] GameObject _quittingDisplay; 

        private const string ConfirmExitContext = "[Popup: Confirm Exit] The user is being asked to confirm they want to exit TelmeVia. Call confirm_exit if they clearly confirm (yes, exit, quit, close it), or cancel_exit if they decline (no, cancel, stay, never mind). Do NOT call either if they ask a question.";

        private AIScreenPrompt _aiPrompt;

        /// <summary>
        /// Handlers are wired in Awake, which runs before the first OnEnable.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _dialogBox.OnNoClick += Close;
            _dialogBox.OnYesClick += OnConfirmQuit;
        }

        private void OnEnable()
        {
            // Closes any AI popup already showing before this one activates, and the
            // null-conditional skips this when the agent manager is absent.
            Singleton<AIAgentManager>.Instance?.CloseCurrentPopup();
            if (_aiPrompt == null)
                _aiPrompt = BuildAiPrompt();
            _aiPrompt.Activate();
        }

        private void OnDisable()
        {
            _aiPrompt?.Cleanup();
        }

        private void OnConfirmQuit()
        {
            StartCoroutine(Quit());
        }

        /// <summary>
        /// Runs as a coroutine so the quitting display can be shown before the app closes.
        /// </summary>
        private IEnumerator Quit()
        {
            _dialogBox.gameObject.SetActive(false);
            _quittingDisplay.gameObject.SetActive(true);

            // Make the UI visible to the user before quitting
            yield return null;

            Singleton<SceneFlowManager>.Instance.QuitApplication();
        }

        private AIScreenPrompt BuildAiPrompt()
        {
            // Unlike the calibration prompts, it has no narrator or display key and does not
            // listen afterwards. It also overrides the widget sorting order and the prompt-block
            // queue.
            var config = new AIScreenPromptConfig
            {
                ForegroundTag = "ConfirmExit",
                ContextDescription = ConfirmExitContext,
                ListenAfter = false,
                InterruptCurrent = true,
                VoiceOnlyWhenAiOff = true,
                SuppressPromptBlockQueue = true,
                WidgetSortingOrderOverride = 22002,
                Actions = new List<AIScreenPromptAction>
                {
                    new AIScreenPromptAction
                    {
                        Key = "confirm_exit",
                        Hint = "Confirms exiting the app. Use ONLY when the user clearly confirms (yes, exit, quit, close it). Do NOT call if the user asks a question.",
                        Callback = _ => { OnConfirmQuit(); Debug.Log("[AIAgent] Exit confirmed via voice"); }
                    },
                    new AIScreenPromptAction
                    {
                        Key = "cancel_exit",
                        Hint = "Cancels exiting and returns to the home screen. Use ONLY when the user clearly declines (no, cancel, stay, never mind). Do NOT call if the user asks a question.",
                        Callback = _ => { Close(); Debug.Log("[AIAgent] Exit cancelled via voice"); }
                    }
                }
            };
            return new AIScreenPrompt(this, config);
        }
    }
}
