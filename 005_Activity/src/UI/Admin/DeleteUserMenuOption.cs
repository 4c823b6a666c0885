/*
 * Client-menu option that opens the linked delete-user confirmation panel when selected.
 */
using UnityEngine;

namespace UI.Admin
{
    public class DeleteUserMenuOption : PatientMenuOption
    {
        [SerializeField] private DeleteUser deleteUserPanel;

        protected override void OnPatientMenuOptionSelected()
        {
            deleteUserPanel.Open();
        }
    }
}
