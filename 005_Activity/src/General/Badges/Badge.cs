/*
 * Shows one badge. The badge image is hidden when no badge sprite is given, and the icon sprite is
 * replaced on every call, even with null.
 */
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace General.Badges
{
    public class Badge : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private Image _badge;
        [SerializeField] private Image _icon;

        #endregion
        
        #region Public Methods

        public void SetBadge(Sprite badgeSprite, Sprite icon)
        {
            _badge.enabled = badgeSprite != null;
            _badge.sprite = badgeSprite;
            _icon.sprite = icon;
        }
        
        #endregion
    }
}
