/*
 * Forwards the account panel's avatar and delete-account button clicks to C# events for a parent
 * to handle. It also passes avatar settings through to the preview display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using General.Avatars;

namespace UI.ActivitySelection.UserPanel.AccountInfo
{
    public class AccountInfoContent : MonoBehaviour
    {
        [SerializeField] private Button _selectAvatarButton = default;
        [SerializeField] private AvatarDisplayPreview _avatarDisplay = default;
        [SerializeField] private Button _deleteAccountButton = default;
        public event Action OnSelectAvatarClick;
        public event Action OnDeleteAccountClick;

        private void Awake()
        {
            _selectAvatarButton.onClick.AddListener(() => OnSelectAvatarClick?.Invoke());
            // The delete button is optional; when it is not assigned, OnDeleteAccountClick is
            // never raised.
            if (_deleteAccountButton)
            {
                _deleteAccountButton.onClick.AddListener(() => OnDeleteAccountClick?.Invoke());
            }
        }

        public void UpdateAvatarPreview(AvatarSettings settings)
        {
            _avatarDisplay.UpdateAvatarPreview(settings);
        }

    }
}
