using UI.General.Modal;

namespace UI.AIIntro
{
    /// <summary>
    /// Tap 1 of the consent chain: "Can Julie listen?" — Yes/No. Yes lets AIIntroPopups
    /// chain to the privacy pop-up and then wire up Julie's voice; No turns her off.
    /// All behaviour lives in TwoChoicePopup.
    /// </summary>
    public class VoiceIntroPopup : TwoChoicePopup { }
}
