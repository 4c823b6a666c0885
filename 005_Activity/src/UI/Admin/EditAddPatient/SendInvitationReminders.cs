/*
 * Mirrors a UI toggle into a read-only property. Start copies the toggle's current state and then
 * updates the property on every change, so other code can read the choice without touching the
 * toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Admin.EditAddPatient
{
    public class SendInvitationReminders : MonoBehaviour
    {
        [SerializeField] private Toggle _sendInvitationRemindersToggle;

        public bool SendInvitationRemindersValue { get; private set; }

        private void Start()
        {
            SendInvitationRemindersValue = _sendInvitationRemindersToggle.isOn;
            _sendInvitationRemindersToggle.onValueChanged.AddListener(value => SendInvitationRemindersValue = value);
        }
    }
}
