using System;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.AIIntro
{
    /// <summary>
    /// Two-choice decision pop-up base — the shape both of our pop-ups (the consent
    /// one, tap 1 of the two-tap consent chain, and the conversation-logging one, tap 2)
    /// share: a Yes/No pair, each answer handled by the caller's <see cref="Show"/>
    /// callback, which chooses the next step. Extends the project's modal base.
    /// </summary>
    public abstract class TwoChoicePopup : Modal
    {
        /// <summary>
        /// The former serialized names keep existing scene and prefab references to the button
        /// after the field was renamed.
        /// </summary>
        [FormerlySerializedAs("_yesButton"), FormerlySerializedAs("_allowButton")] [SerializeField] private TelmeViaButton _acceptButton;
        [SerializeField] private Button _declineButton;

        /// <summary>
        /// The caller's answer callback (bool: accepted — true for Yes, false for
        /// No). Set once per Show call and dropped after the first answer, so a
        /// double-click can't answer twice.
        /// </summary>
        private Action<bool> _onAnswer;

        protected override void Awake()
        {
            base.Awake();

            // Handlers are attached once in Awake, so repeated Show calls only swap the callback
            // and never stack listeners.
            _acceptButton.OnClick += () => Answer(true);
            _declineButton.onClick.AddListener(() => Answer(false));
        }

        /// <summary>
        /// Opens the pop-up; <paramref name="onAnswer"/> runs once per user
        /// answer (Yes path or No path).
        /// </summary>
        public void Show(Action<bool> onAnswer)
        {
            // A second Show before an answer replaces the earlier callback, which is then never
            // called.
            _onAnswer = onAnswer;
            Open();
        }

        /// <summary>Records the answer and forwards it, consuming the callback.</summary>
        private void Answer(bool accepted)
        {
            Action<bool> callback = _onAnswer;
            // The callback is cleared before invoking so a re-entrant answer, or one arriving
            // while the callback opens the pop-up again, cannot fire the old callback twice.
            _onAnswer = null;
            callback?.Invoke(accepted);
        }
    }
}
