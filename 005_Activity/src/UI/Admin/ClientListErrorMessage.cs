/*
 * Shows one of two messages in the client list area, each with a clickable link. The no-clients
 * message opens an add-client pop-up, and the retry message runs an action the caller supplies.
 * Both Show methods toggle the whole object with their flag and fill in text and link only when
 * showing. The link button is looked up once in Awake on the link text's object.
 */
using System;
using General.Debugging;
using General.Extensions;
using TMPro;
using UnityEngine;

namespace UI.Admin
{
    public class ClientListErrorMessage : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private TextMeshProUGUI _link;

        [SerializeField] private AdminPatientAddPanel _addClientPopUp;
        [SerializeField] private AdminPatientAddPanel _addClientPopUpLowRom;

        private UI.General.Buttons.EnlargeOnHoverButton _linkButton;
        
        /// <summary>
        /// Returns _addClientPopUpLowRom when DebugUtils.LowRomEnabled is set and that field is
        /// assigned; otherwise returns _addClientPopUp.
        /// </summary>
        private AdminPatientAddPanel AddClientPopUp
        {
            get
            {
                return DebugUtils.LowRomEnabled && _addClientPopUpLowRom != null
                    ? _addClientPopUpLowRom
                    : _addClientPopUp;
            }
        }

        private void Awake()
        {
            _linkButton = _link.GetComponent<UI.General.Buttons.EnlargeOnHoverButton>();
        }

        private void OnDisable()
        {
            // Clears link actions on disable. Each Show call also clears them before adding its own
            // listener, so one click fires only the current action.
            _linkButton.onClick.RemoveAllListeners();
        }

        public void ShowNoClientsMessage(bool show)
        {
            gameObject.SetActive(show);

            if (!show)
            {
                return;
            }

            _message.text = "Admin/UserList/NoClients".GetLocalizedText();
            _link.text = "Admin/UserList/AddClientHyperlink".GetLocalizedText();
            _linkButton.onClick.RemoveAllListeners();
            // The pop-up is chosen when this message is shown, not when the link is clicked.
            _linkButton.onClick.AddListener(AddClientPopUp.Open);
        }
        
        public void ShowRetryConnectionMessage(bool show, Action followUpAction = null)
        {
            gameObject.SetActive(show);

            if (!show)
            {
                return;
            }

            _message.text = "Admin/UserList/RetryConnection".GetLocalizedText();
            _link.text = "Admin/UserList/RetryConnectionLink".GetLocalizedText();
            _linkButton.onClick.RemoveAllListeners();
            // Without a follow-up action the link shows its text but does nothing when clicked.
            if (followUpAction != null)
            {
                _linkButton.onClick.AddListener(followUpAction.Invoke);
            }
        }
    }
}
