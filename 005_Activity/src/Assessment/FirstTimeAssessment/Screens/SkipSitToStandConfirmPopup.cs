/*
 * Shows a blocking yes/no choice on whether to skip the sit-to-stand calibration, and accepts the
 * answer from the dialog's buttons or from two voice-assistant actions. Show stores the two
 * callbacks and activates the GameObject. OnEnable builds the assistant prompt once and activates
 * it on every show, and OnDisable cleans it up. Yes, No and Cancel clicks and both voice actions
 * all end in Close, which clears the stored callbacks, hides the object and then runs the chosen
 * callback. The dialog button handlers are hooked up once, in Awake.
 */
using AIAgent;
using UI.General;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.Screens
{
    /// <summary>
    /// In-screen confirmation popup shown when a patient presses Skip. Confirm action lets the
    /// caller continue past the assessment right away to the activity; Cancel lets them back into it.
    /// </summary>
    public class SkipSitToStandConfirmPopup : MonoBehaviour
    {
        [SerializeField]
        private DialogBox _dialogBox;

        /// <summary>
        /// Passed as the prompt's ContextDescription. It names the same confirm_skip and
        /// cancel_skip keys that BuildAiPrompt registers, so the text and the action keys must be
        /// changed together.
        /// </summary>
        const string SkipConfirmContext = "[Popup: Skip Assessment] A dialog is open on screen asking the user to confirm whether to skip the sit-to-stand calibration and go straight to their activity. It offers two choices: skip (start at level 1), or stay and personalize (do the calibration). Skipping means their difficulty won't be properly calibrated. The dialog is blocking and is waiting on their answer. Call confirm_skip if they choose to skip (yes, skip, go to the game, straight to the activity). Call cancel_skip if they choose to stay and calibrate, in ANY form - both a refusal to skip and a positive choice to calibrate mean cancel_skip (no, don't skip, personalize, calibrate, do the test, let's do the calibration, I'll do it). Do NOT call either ONLY if they ask a question instead of deciding.";

        /// <summary>
        /// Built on the first enable and reused by every later show.
        /// </summary>
        AIScreenPrompt _aiPrompt;
        /// <summary>
        /// Both callbacks are cleared on every close, so each Show must supply them again.
        /// </summary>
        System.Action _onConfirm;
        System.Action _onCancel;
        /// <summary>
        /// Makes Subscribe idempotent so handlers are never added twice. With no dialog box
        /// assigned, Subscribe does nothing and leaves this false.
        /// </summary>
        bool _subscribed;

        void Awake()
        {
            // Awake runs once, on the first activation, so the button handlers are attached before
            // any click can arrive.
            Subscribe();
        }

        void OnEnable()
        {
            // Re-register whenever shown.
            _aiPrompt ??= BuildAiPrompt();
            // Runs on every enable, including shows after the first, with the same prompt
            // instance.
            _aiPrompt.Activate(true);
        }

        void OnDisable()
        {
            _aiPrompt?.Cleanup();
        }

        /// <summary>
        /// Shows the popup. onConfirm runs after the popup closes and the caller should continue
        /// past the assessment; onCancel runs after the popup closes when the user stays.
        /// </summary>
        public void Show(System.Action onConfirm, System.Action onCancel = null)
        {
            _onConfirm = onConfirm;
            _onCancel = onCancel;
            // On an inactive object this triggers Awake on the first show and OnEnable each time.
            // If the popup is already visible, only the callbacks are replaced.
            gameObject.SetActive(true);
        }

        void Subscribe()
        {
            if (_subscribed || _dialogBox == null)
            {
                return;
            }

            _dialogBox.OnYesClick += HandleConfirm;
            _dialogBox.OnNoClick += HandleCancel;
            // The dialog's cancel button is treated the same as choosing No.
            _dialogBox.OnCancelClick += HandleCancel;
            _subscribed = true;
        }

        void HandleConfirm()
        {
            // The field is read here, before Close clears it, so the chosen callback still reaches
            // Close as its argument.
            Close(_onConfirm);
        }

        void HandleCancel()
        {
            Close(_onCancel);
        }

        /// <summary>
        /// Closes the popup, clears the pending callbacks (so a repeat or dialog-button tap can't
        /// double-fire) and then invokes the chosen one.
        /// </summary>
        void Close(System.Action callback)
        {
            // A second close, such as a voice action arriving after a button tap, finds both
            // fields null and invokes nothing.
            _onConfirm = null;
            _onCancel = null;
            // Deactivating triggers OnDisable, so the assistant prompt is cleaned up before the
            // callback runs.
            gameObject.SetActive(false);
            callback?.Invoke();
        }

        AIScreenPrompt BuildAiPrompt()
        {
            return new AIScreenPrompt(this, new AIScreenPromptConfig
            {
                ForegroundTag = "SkipSitToStandConfirm",
                ContextDescription = SkipConfirmContext,
                ListenAfter = false,
                InterruptCurrent = true,
                VoiceOnlyWhenAiOff = true,
                Actions = new System.Collections.Generic.List<AIScreenPromptAction>
                {
                    new AIScreenPromptAction
                    {
                        Key = "confirm_skip",
                        Hint = "Confirms skipping the calibration and going straight to the activity. Use ONLY when the user clearly confirms (yes, skip, go to the game, straight to the activity). Do NOT call if the user asks a question.",
                        Callback = _ =>
                        {
                            // Voice input goes through the same handler as the Yes button, so
                            // closing and callback order match. The log line runs after the
                            // callback.
                            HandleConfirm();
                            Debug.Log("[AIAgent] Skip-assessment confirmed via voice");
                        }
                    },
                    new AIScreenPromptAction
                    {
                        Key = "cancel_skip",
                        Hint = "Cancels skipping and stays to personalize. Use when the user chooses to stay and calibrate - BOTH refusing the skip (no, don't skip) and positively choosing to calibrate (let's do the calibration, personalize my level, do the test) mean cancel_skip. Do NOT call if the user asks a question.",
                        Callback = _ =>
                        {
                            HandleCancel();
                            Debug.Log("[AIAgent] Skip-assessment cancelled via voice");
                        }
                    }
                }
            });
        }
    }
}
