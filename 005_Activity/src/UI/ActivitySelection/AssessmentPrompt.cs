/*
 * Modal that offers the optional standing calibration before an activity, by button or by voice.
 * ShowAssessmentPromptOnActivitySelect decides whether it should appear. While it is enabled, an
 * AI screen prompt narrates it and listens, and its accept and decline actions run the same
 * handlers as the dialog's Yes and No. Accepting raises OnGoToAssessmentRequest and declining
 * raises SkipAssessmentClicked. Either one hides the object, which runs OnDisable and cleans up
 * the AI prompt.
 */
using Assessment.FirstTimeAssessment;
using General.Globals;
using AIAgent;
using SceneControllers;
using System;
using System.Collections.Generic;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using GlobalBehaviours;

namespace UI.ActivitySelection
{
    public class AssessmentPrompt : Modal {
        public delegate void OnSkipAssessment();
        /// <summary>
        /// Unlike the Action event below, it has no default handler, so it is raised with a
        /// null-conditional call.
        /// </summary>
        public event OnSkipAssessment SkipAssessmentClicked;
        public event Action OnGoToAssessmentRequest = () => { };

        [SerializeField] private DialogBox _dialogBox;

        private AssessmentSaveData _assessmentSaveData;

        /// <summary>
        /// Dialog handlers are wired once here. OnEnable runs before Start on first activation, so
        /// the AI prompt is already active by then.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _dialogBox.OnYesClick += OnDialogBoxYesClick;
            _dialogBox.OnNoClick += OnDialogBoxCancelClick;
        }

        private const string CalibrationNarratorKey = "Audio/Calibration/CalibrationPrompt";
        private const string CalibrationDisplayKey = "Calibration/CalibrationPrompt";
        private const string CalibrationContext = "[Popup: Calibration] The user is being asked if they want to do a quick sit-to-stand calibration before starting their activity, so TelmeVia can set the right level of challenge. They can accept to start the calibration, or decline to skip straight to the game.";
        
        private AIScreenPrompt _aiPrompt;

        /// <summary>
        /// Reads fresh save data on each call. Returns true only when the playing user's saved
        /// stance is not sitting, the assessment is not yet complete and the show-prompt flag is
        /// set, so a sitting user never sees the prompt.
        /// </summary>
        public bool ShowAssessmentPromptOnActivitySelect()
        {
            var saveData = new AssessmentSaveData();

            var isSitting = Global.UserSettings.PlayingUser.SavedStance.IsSitting();
            if (isSitting) return false;

            var assessmentIncomplete = !saveData.GetAssessmentComplete();
            var showAssessmentPromptOnStartup = saveData.GetShowAssessmentPrompt();

            if(!assessmentIncomplete || showAssessmentPromptOnStartup == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The prompt is built once and reused, and each enable re-activates it, pairing with
        /// Cleanup in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            if (_aiPrompt == null)
                _aiPrompt = BuildAiPrompt();
            _aiPrompt.Activate();
        }

        private void OnDisable()
        {
            _aiPrompt?.Cleanup();
        }

        private void OnDialogBoxYesClick()
        {
            // The request is raised before hiding, so listeners run while this object is still
            // active.
            OnGoToAssessmentRequest();
            gameObject.SetActive(false);
        }

        private void OnDialogBoxCancelClick()
        {
            SkipAssessmentClicked?.Invoke();
            gameObject.SetActive(false);
        }

        private AIScreenPrompt BuildAiPrompt()
        {
            var config = new AIScreenPromptConfig
            {
                ForegroundTag = "Calibration",
                ContextDescription = CalibrationContext,
                NarratorKey = CalibrationNarratorKey,
                CannedDisplayTextKey = CalibrationDisplayKey,
                ListenAfter = true,
                InterruptCurrent = true,
                VoiceOnlyWhenAiOff = true,
                Actions = new List<AIScreenPromptAction>
                {
                    new AIScreenPromptAction
                    {
                        Key = "accept_calibration",
                        Hint = "Accepts the calibration. Use ONLY when the user clearly agrees (yes, sure, okay, let's do it). Do NOT call if the user asks a question.",
                        Callback = _ => { OnDialogBoxYesClick(); Debug.Log("[AIAgent] Calibration accepted via voice"); }
                    },
                    new AIScreenPromptAction
                    {
                        Key = "decline_calibration",
                        Hint = "Declines the calibration and skips to the game. Use ONLY when the user clearly refuses (no, not right now, skip it). Do NOT call if the user asks a question.",
                        Callback = _ => { OnDialogBoxCancelClick(); Debug.Log("[AIAgent] Calibration declined via voice"); }
                    }
                }
            };
            return new AIScreenPrompt(this, config);
        }
    }

}
