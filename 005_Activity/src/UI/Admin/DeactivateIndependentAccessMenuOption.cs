/*
 * Client-menu option that, when selected, opens the linked confirmation panel for deactivating
 * independent access.
 */
using UnityEngine;

namespace UI.Admin
{
    public class DeactivateIndependentAccessMenuOption : PatientMenuOption
    {
        [SerializeField]
        private DeactivateIndependentAccess deactivateIndependentAccessPanel;

        protected override void OnPatientMenuOptionSelected()
        {
            deactivateIndependentAccessPanel.Open();
        }
    }
}
