/*
 * Shows a thank-you screen filled with the playing user's first name and an email notice, and
 * hides it again on continue while sending an analytics click.
 */
using General;
using General.Globals;
using General.JaltadorAnalytics;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StandaloneThankYouScreen : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _completionScreenName;
    [SerializeField] private LocalizationParamsManager _emailParams;
    [SerializeField] private Localize _completionScreenEmailText;
    [SerializeField] private LocalizedString _weSentAnEmailTerm;
    [SerializeField] private LocalizedString _weSentAnEmailAnonymousTerm;
    
    [SerializeField] private Button _continueButton;

    private bool _openedManually;

    private void Awake()
    {
        _continueButton.onClick.AddListener(HideScreen);
        // SetScreenActive sets the flag before activating, so if that activation runs Awake for
        // the first time the screen is not hidden again.
        if (!_openedManually) gameObject.SetActive(false);
    }

    public void SetScreenActive()
    {
        _openedManually = true;
        gameObject.SetActive(true);
        
        _completionScreenName.text = Singleton<AppSettings>.Instance.UserSettings.PlayingUser.FirstName.ToUpper();
        string email = Singleton<AppSettings>.Instance.UserSettings.PlayingUser.Email;
        // With an email, the term that takes it as its EMAIL parameter is used; an empty or null
        // email falls back to the anonymous term.
        if (!string.IsNullOrEmpty(email))
        {
            _completionScreenEmailText.Term = _weSentAnEmailTerm.mTerm;
            _emailParams.SetParameterValue("EMAIL", email, true);
        }
        else
        {
            _completionScreenEmailText.Term = _weSentAnEmailAnonymousTerm.mTerm;
        }

        // Opening the screen stops the analytics timer of this name.
        Singleton<AnalyticsManager>.Instance.StopTimer("Apple Subscription Flow");
    }
    
    private void HideScreen()
    {
        gameObject.SetActive(false);
        // This runs on a continue click, so the click event is sent here.
        Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Thank You Subscription Continue");
    }
}
