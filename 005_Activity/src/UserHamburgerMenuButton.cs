using General.Extensions;
using UI.Admin;
using UnityEngine;
using UnityEngine.UI;

public class UserHamburgerMenuButton : MonoBehaviour
{
    private UserMenu _userMenu;
    
    
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(ShowUserMenu);
        _userMenu = FindAnyObjectByType<UserMenu>();
    }

    /// <summary>
    /// The user must be set on the menu before positioning, which reads options for that user's
    /// status.
    /// </summary>
    private void ShowUserMenu()
    {
        _userMenu.SetUserForMenu(GetComponentInParent<AdminPatientButton>());
        SetUserMenuPosition();
        
        _userMenu.ShowBlocker();
    }

    private void SetUserMenuPosition() // determines how far up the menu should pop depending on the person's datastatus. If its an invite, it should pop further since there are more options in the menu
    {
        var hamburgerMenuButtonRectTransform = GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        hamburgerMenuButtonRectTransform.GetWorldCorners(corners);
        
        var adminPatientButton = GetComponentInParent<AdminPatientButton>();
        float menuHeight = SetUserMenuButtonVisibilityAndReturnHeight(adminPatientButton.UserStatus, adminPatientButton.User);
        // The menu height and the 2 and 40 unit offsets are multiplied by the root canvas scale
        // factor so they follow canvas scaling.
        float scaleFactor = _userMenu.GetComponentInParent<Canvas>().rootCanvas.scaleFactor;
        float adjustedMenuHeight = menuHeight * scaleFactor;

        // corners[1] is the button's top-left corner; the menu goes 2 scaled units left of and
        // below it.
        float setX = corners[1].x + -2f * scaleFactor;
        float userMenuStartPosY = corners[1].y + -2f * scaleFactor;

        // If the menu would reach below y 0, it is raised to its height plus 40 scaled units;
        // height 300 at scale 2 gives y 680.
        if (userMenuStartPosY - adjustedMenuHeight < 0f) userMenuStartPosY = adjustedMenuHeight + 40f * scaleFactor;

        _userMenu.transform.position = new Vector3(setX, userMenuStartPosY, _userMenu.transform.position.z);
    }
    
    private float SetUserMenuButtonVisibilityAndReturnHeight(AdminPatientButtonTag.TagState tagState, General.Configuration.User user)
    {
        var userMenuOptions = _userMenu.GetOptionsForTag(tagState);
       
        var height = 0f;
        // Any login mode other than email and password counts as SSO; options flagged HideFromSsoUser are
        // deactivated for those users.
        var userLoginModeIsSso = user.LoginMode != OBTENEX.Portal.Lib.LoginMode.EmailUsernamePassword;

        foreach (var userMenuOption in userMenuOptions)
        {
            var shouldUserMenuOptionBeShown = userLoginModeIsSso && userMenuOption.HideFromSsoUser;
            userMenuOption.gameObject.SetActive(!shouldUserMenuOptionBeShown);
            height += userMenuOption.GetComponent<RectTransform>().GetHeight();
        }

        return height;
    }
}
