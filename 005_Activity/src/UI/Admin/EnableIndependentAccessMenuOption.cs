/*
 * Client-menu option that opens the independent-access invitation modal when selected.
 */
using UnityEngine;

namespace UI.Admin
{
    public class EnableIndependentAccessMenuOption : PatientMenuOption
    {
        [SerializeField] private EnableIndependentAccess enableIndependentAccess;

        protected override void OnPatientMenuOptionSelected()
        {
            enableIndependentAccess.Open();
        }
    }
}
