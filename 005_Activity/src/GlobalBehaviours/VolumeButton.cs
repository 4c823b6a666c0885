/*
 * Picks one of three volume icons for a volume level and shows it on the button. VolumePanel
 * reuses the same mapping for its own status images.
 */
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Image))]
    public class VolumeButton : GlobalButton
    {
        public const float NormalVolumeThreshold = 0.4f;

        [SerializeField] private Sprite _volumeNormalSprite;
        [SerializeField] private Sprite _volumeLowSprite;
        [SerializeField] private Sprite _volumeOffSprite;
        [SerializeField] private Image _iconDisplay;

        public void UpdateVolumeButton(float volume)
        {
            _iconDisplay.sprite = GetSpriteForVolume(volume);
        }

        public Sprite GetSpriteForVolume(float volume)
        {
            // Cases are tested in order. For example, 0.5 gives the normal icon, 0.4 exactly and
            // 0.1 give the low icon, and 0 or any negative value gives the off icon.
            switch (volume)
            {
                case > NormalVolumeThreshold:
                    return _volumeNormalSprite;
                case > 0:
                    return _volumeLowSprite;
                default:
                    return _volumeOffSprite;
            }
        }
    }
}
