using UI.General.Modal;

namespace UI.AIIntro
{
    /// <summary>
    /// Tap 2 of the consent chain: the conversation-logging consent, Yes/No.
    /// Yes opts the user into conversation logging; No opts out. Shown right
    /// after Yes on the consent pop-up. All behaviour lives in TwoChoicePopup.
    /// </summary>
    public class VoicePrivacyPopup : TwoChoicePopup { }
}
