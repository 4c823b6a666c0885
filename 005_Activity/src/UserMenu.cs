/*
 * Holds a popup menu of user actions with one option set for each tag state. A blocker behind the
 * menu closes it when clicked. Callers record the user and button, and pick the options for the
 * user's state. Close restores the position saved in Start and hides the options.
 */
using UI.Admin;
using UnityEngine;
using UnityEngine.UI;

public class UserMenu : MonoBehaviour
{
    [SerializeField] private GameObject _userMenuBlocker;
    
    public PatientMenuOption[] PatientMenuOptionsWhenStatusIsNone;
    public PatientMenuOption[] PatientMenuOptionsWhenStatusIsActive;
    public PatientMenuOption[] PatientMenuOptionsWhenStatusIsDeactivated;
    public PatientMenuOption[] PatientMenuOptionsWhenStatusIsInvited;
    
    [HideInInspector]
    public Vector2 originalPosition;

    public General.Configuration.User User { get; private set; }
    public AdminPatientButton AdminPatientButton { get; private set; }

    private void Start()
    {
        // The position is saved once at Start, so a Close before Start would restore a zero
        // position.
        _userMenuBlocker.GetComponent<Button>().onClick.AddListener(Close);
        originalPosition = GetComponent<RectTransform>().anchoredPosition;
    }

    public void Close()
    {
        GetComponent<RectTransform>().anchoredPosition = originalPosition;
        _userMenuBlocker.SetActive(false);
        
        // GetComponentsInChildren returns only active components, so only the options currently
        // shown are hidden and unhighlighted.
        foreach (var childTransform in GetComponentsInChildren<PatientMenuOption>())
        {
            childTransform.gameObject.SetActive(false);
            childTransform.RemoveHighlight();
        }
    }

    public void ShowBlocker()
    {
        _userMenuBlocker.SetActive(true);
    }

    public void SetUserForMenu(AdminPatientButton button)
    {
        AdminPatientButton = button;
        // The user is taken from the button at this moment, so later changes to the button's User
        // are not reflected here.
        User = button.User;
    }

    public PatientMenuOption[] GetOptionsForTag(AdminPatientButtonTag.TagState tagState)
    {
        // Each known tag state maps to its own array, and any other value throws
        // ArgumentOutOfRangeException.
        return tagState switch
        {
            AdminPatientButtonTag.TagState.Deactivated => PatientMenuOptionsWhenStatusIsDeactivated,
            AdminPatientButtonTag.TagState.Invited => PatientMenuOptionsWhenStatusIsInvited,
            AdminPatientButtonTag.TagState.LoginActive => PatientMenuOptionsWhenStatusIsActive,
            AdminPatientButtonTag.TagState.None => PatientMenuOptionsWhenStatusIsNone,
            _ => throw new System.ArgumentOutOfRangeException(nameof(tagState), tagState, null)
        };
    }
}
