/*
 * Account info tab that shows one of two content variants according to the brand and connects it
 * to the avatar picker and delete-account modals. Awake hides both contents, enables the one
 * Content selects, and shows the save button only for the default brand. It also times the screen
 * for analytics while enabled.
 */
using General;
using General.Avatars;
using General.Debugging;
using General.JaltadorAnalytics;

using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.ActivitySelection.UserPanel
{
    public class AccountInfoTab : MonoBehaviour
    {
        [SerializeField] private AccountInfo.AccountInfoContent _defaultContent;
        [SerializeField] private AccountInfo.AccountInfoContent _syrivioContent;
        [SerializeField] private Button _saveButton;
        [SerializeField] private AvatarSelectMenu _selectAvatarModal;
        [SerializeField] private DeleteAccountModal _deleteAccountModal;

        /// <summary>
        /// Evaluated on every access: the Default brand uses _defaultContent, and any other brand
        /// uses _syrivioContent.
        /// </summary>
        private AccountInfo.AccountInfoContent Content => DebugUtils.Brand switch
        {
            Branding.Brand.Default => _defaultContent, _ => _syrivioContent
        };

        private void Awake()
        {
            _defaultContent.gameObject.SetActive(false);
            _syrivioContent.gameObject.SetActive(false);
            Content.gameObject.SetActive(true); // set active the content based on the brand
            
            _saveButton.gameObject.SetActive(DebugUtils.Brand == Branding.Brand.Default);

            Content.OnSelectAvatarClick += OnSelectAvatarClick;
            // Both modals start closed; the avatar modal's OnChange updates the preview on the
            // active content.
            _selectAvatarModal.Close();
            _selectAvatarModal.OnChange += Content.UpdateAvatarPreview;

            Content.OnDeleteAccountClick += OnDeleteAccountClick;
            _deleteAccountModal.Close();
        }
        
        private void OnDestroy()
        {
            // Unity's overloaded != skips a destroyed modal. Removal relies on Content resolving
            // to the same object it did in Awake.
            if (_selectAvatarModal != null)
                _selectAvatarModal.OnChange -= Content.UpdateAvatarPreview;
        }

        private void OnSelectAvatarClick()
        {
            _selectAvatarModal.Open();
        }

        private void OnDeleteAccountClick()
        {
            _deleteAccountModal.Open();
        }

        private void OnEnable()
        {
            Globals.Singleton<AnalyticsManager>.Instance.StartTimer(AnalyticsManager.ScreenName.AccountInfo);
        }

        private void OnDisable()
        {
            // The null-conditional tolerates a missing analytics singleton at disable time.
            Globals.Singleton<AnalyticsManager>.Instance?.StopTimer(AnalyticsManager.ScreenName.AccountInfo);
        }
    }
}
