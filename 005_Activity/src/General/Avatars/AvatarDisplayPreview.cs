/*
 * Shows the avatar's preview sprite in an Image. On enable it loads the saved settings for the
 * serialized options, builds a fresh AvatarModifier from those options and shows the sprite for
 * the settings' body type. UpdateAvatarPreview can then redraw it from other settings.
 */
using General.Avatars.Options;
using UnityEngine;
using UnityEngine.UI;

namespace General.Avatars
{
    public class AvatarDisplayPreview : MonoBehaviour
    {
        [SerializeField] private Image _avatarImage;
        [SerializeField] private AvatarOptions _avatarOptions;

        private AvatarModifier _avatarModifier;

        protected void OnEnable()
        {
            AvatarSettings avatarSettings = AvatarSaveData.GetAvatarSettings(_avatarOptions);

            _avatarModifier = new AvatarModifier(_avatarOptions);
            _avatarModifier.SetAvatarSettings(avatarSettings);

            UpdateAvatarPreview(avatarSettings);
        }

        /// <summary>
        /// Relies on OnEnable having run first, since the modifier is only created there; each call
        /// pushes the settings into the modifier before asking it for the sprite.
        /// </summary>
        public void UpdateAvatarPreview(AvatarSettings settings)
        {
            _avatarModifier.SetAvatarSettings(settings);

            _avatarImage.sprite = _avatarModifier.GetAvatarPreviewForBodyType(settings.BodyType);
        }
    }
}
