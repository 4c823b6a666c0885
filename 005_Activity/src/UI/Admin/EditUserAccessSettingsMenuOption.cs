using UnityEngine;

namespace UI.Admin
{
    /// <summary>
    /// Menu entry that opens the password-change modal for the selected client.
    /// </summary>
    public class EditUserAccessSettingsMenuOption : PatientMenuOption
    {
        [SerializeField]
        private EditUserAccessSettings EditUserAccessSettingsPanel;

        protected override void OnPatientMenuOptionSelected()
        {
            EditUserAccessSettingsPanel.Open();
        }
    }
}
