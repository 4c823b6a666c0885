/*
 * Client-menu option that opens an edit-user panel. It uses the low-range-of-motion variant when
 * DebugUtils.LowRomEnabled is set and that panel is assigned, and the standard panel otherwise.
 */
using General.Debugging;
using UnityEngine;

namespace UI.Admin
{
    public class EditClientInformationMenuOption : PatientMenuOption
    {
        [SerializeField] private EditUserPanel _editUserPanel;
        [SerializeField] private EditUserPanel _editUserPanelLowRom;

        protected override void OnPatientMenuOptionSelected()
        {
           EditUserPanel.Open();
        }

        private EditUserPanel EditUserPanel
        {
            get
            {
                return DebugUtils.LowRomEnabled && _editUserPanelLowRom != null
                    ? _editUserPanelLowRom
                    : _editUserPanel;
            }
        }
    }
}
