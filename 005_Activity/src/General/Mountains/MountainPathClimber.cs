/*
 * Climber marker on the mountain path that shows the player's avatar and tints its marker and
 * avatar border. At Awake it finds an AvatarSelectMenu in the scene, including inactive objects,
 * and subscribes the avatar preview to its OnChange. It unsubscribes in OnDestroy, so the menu
 * keeps no handler for a destroyed climber.
 */
using General.Avatars;
using UnityEngine;
using UnityEngine.UI;

namespace General.Mountains
{
    public class MountainPathClimber : MonoBehaviour
    {
        [SerializeField] private AvatarDisplayPreview _avatar;
        [SerializeField] private Image _markerFill;
        [SerializeField] private Image _markerBorder;
        [SerializeField] private Image _avatarBorder;
        
        private AvatarSelectMenu _avatarChange;

        private void Awake()
        {
            _avatarChange = FindAnyObjectByType<AvatarSelectMenu>(FindObjectsInactive.Include);
            if (_avatarChange != null)
            {
                _avatarChange.OnChange += _avatar.UpdateAvatarPreview;
            }
        }

        private void OnDestroy()
        {
            if (_avatarChange != null)
            {
                _avatarChange.OnChange -= _avatar.UpdateAvatarPreview;
            }
        }

        /// <summary>
        /// The border color is used for both the marker border and the avatar border.
        /// </summary>
        public void SetColors(Color mainColor, Color borderColor)
        {
            _markerFill.color = mainColor;
            _markerBorder.color = borderColor;
            _avatarBorder.color = borderColor;
        }
    }
}
