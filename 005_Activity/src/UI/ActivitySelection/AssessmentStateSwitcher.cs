/*
 * Debug control that toggles the saved first-time assessment state between complete and
 * incomplete. Start creates the save-data accessor, sets the button label from the saved state and
 * subscribes to its clicks. Each click re-reads the saved value, writes the opposite and relabels
 * the button.
 */
using Assessment.FirstTimeAssessment;
using General.Attributes;
using SceneControllers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.ActivitySelection
{
    /// <summary>
    /// Used as a debug button to allow tester to change the state between
    /// completed and incomplete
    /// </summary>
    public class AssessmentStateSwitcher : global::General.ValvotixMonoBehaviour
    {
        [FindInScene]
        private AssessmentStateSwitchButton _stateSwitchButton;
        
        private AssessmentSaveData _saveData;

        protected override void Start()
        {
            base.Start();

            _saveData = new AssessmentSaveData();

            InitializeStateSwitchButton();
        }

        private void InitializeStateSwitchButton()
        {
            var assessmentIsComplete = GetAssessmentIsComplete();
            _stateSwitchButton.SetIsComplete(assessmentIsComplete);
            _stateSwitchButton.OnClick += OnSwitchButtonClicked;
        }

        private void OnSwitchButtonClicked()
        {
            // The new state is the inverse of what is saved now, not of a cached flag, so it stays
            // correct if another screen changed the save.
            var afterClickComplete = !GetAssessmentIsComplete();
            if (afterClickComplete)
            {
                _saveData.SetAssessmentComplete(1);
            }
            else
            {
                _saveData.SetAssessmentAsIncomplete();
            }
            _stateSwitchButton.SetIsComplete(afterClickComplete);
        }

        private bool GetAssessmentIsComplete()
        {
            return _saveData.GetAssessmentComplete();
        }
    }
}
