/*
 * Modal version of the calibration prompt for users who must calibrate. Accepting raises
 * OnGoToAssessment, while the No button, the Cancel button, a modal close or a voice decline each
 * raise OnDeclineMandatory. Like the optional prompt, it builds an AI screen prompt once,
 * activates it on each enable and cleans it up on disable. Its voice actions are routed to the
 * same handlers as the buttons.
 */
using System;
using System.Collections.Generic;
using AIAgent;
using UI.General;
using UI.General.Modal;
using UnityEngine;

namespace UI.ActivitySelection
{
    public class AssessmentPromptMandatory : Modal {
        [SerializeField] private DialogBox _dialogBox;

        /// <summary>
        /// Both events start with no-op handlers, so they can be raised without null checks.
        /// </summary>
        public event Action OnGoToAssessment = () => { };
        public event Action OnDeclineMandatory = () => { };

        private const string CalibrationNarratorKey = "Audio/Calibration/CalibrationPrompt";
        private const string CalibrationDisplayKey = "Calibration/CalibrationPrompt";
        private const string CalibrationContext = "[Popup: Calibration] The user is being asked to do a quick sit-to-stand calibration before starting their activity, so TelmeVia can set the right level of challenge. The calibration is required for this user: they can accept to start it, or decline, which returns them to the activity menu instead of starting the game.";

        private AIScreenPrompt _aiPrompt;

        protected override void Start()
        {
            base.Start();
            _dialogBox.OnYesClick += OnDialogBoxYesClick;
            _dialogBox.OnNoClick += OnDialogBoxDeclineClick;
            _dialogBox.OnCancelClick += OnDialogBoxDeclineClick;
            // A modal close is handled the same as pressing No or Cancel.
            OnClose += () => {
                OnDeclineMandatory();
            };
        }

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
            // Here the object hides before the event is raised, the reverse of the optional
            // prompt, so OnDisable has already cleaned up the AI prompt when listeners run.
            gameObject.SetActive(false);
            OnGoToAssessment();
        }

        private void OnDialogBoxDeclineClick()
        {
            gameObject.SetActive(false);
            OnDeclineMandatory();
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
                        // Action keys match the optional prompt's, but here declining returns the
                        // user to the activity menu rather than into the game.
                        Key = "accept_calibration",
                        Hint = "Accepts the calibration. Use ONLY when the user clearly agrees (yes, sure, okay, let's do it). Do NOT call if the user asks a question.",
                        Callback = _ => { OnDialogBoxYesClick(); Debug.Log("[AIAgent] Mandatory calibration accepted via voice"); }
                    },
                    new AIScreenPromptAction
                    {
                        Key = "decline_calibration",
                        Hint = "Declines the calibration and returns to the activity menu. Use ONLY when the user clearly refuses (no, not right now). Do NOT call if the user asks a question.",
                        Callback = _ => { OnDialogBoxDeclineClick(); Debug.Log("[AIAgent] Mandatory calibration declined via voice"); }
                    }
                }
            };
            return new AIScreenPrompt(this, config);
        }
    }
}
