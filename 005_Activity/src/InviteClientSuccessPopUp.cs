/*
 * Opens a modal announcing a client invite, choosing the header by whether the invite was resent
 * and filling the client name from the user's first name.
 */
using General.Extensions;
using I2.Loc;
using TMPro;
using UI.General.Modal;
using UnityEngine;

[RequireComponent(typeof(Modal))]
public class InviteClientSuccessPopUp : MonoBehaviour
{
    [SerializeField] private LocalizationParamsManager _secondaryTextParams;
    [SerializeField] private TextMeshProUGUI _headerText;
    
    private Modal _modal;

    private const string ClientNameParam = "CLIENT_NAME";


    public void ShowUI(General.Configuration.User user, bool resent = false)
    {
        if (resent)
        {
            // A resent invite gets its own localized header, and a first invite gets the default
            // one.
            _headerText.text = "ActivitySelect/Home/ReInviteUserSuccessHeader".GetLocalizedText();
        }
        else
        {
            _headerText.text = "ActivitySelect/Home/InviteClientSuccessHeader".GetLocalizedText();
        }
        
        _secondaryTextParams.SetParameterValue(ClientNameParam, user.FirstName);

        // The Modal is looked up on first use and cached; RequireComponent ensures one exists on
        // this object.
        if (_modal == null)
        {
            _modal = GetComponent<Modal>();
        }

        _modal.Open();
    }
}
