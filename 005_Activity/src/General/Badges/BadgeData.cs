using General.Extensions;
using UnityEngine;

namespace General.Badges
{
    /// <summary>
    /// Defines one badge type's look in one place: its sprite, the medal gradient colours, the icon
    /// tint and the ladder plate colours.
    /// </summary>
    [CreateAssetMenu(menuName = "Jaltador/Badges/BadgeData")]
    public class BadgeData : ScriptableObject
    {
        #region Properties

        public BadgeType BadgeType => _type;
        public Sprite Sprite => _badgeSprite;

        /// <summary>
        /// The bright end of the medal's gradient.
        /// </summary>
        public Color MedalLight => _medalLight;

        /// <summary>
        /// The shadowed end of it.
        /// </summary>
        public Color MedalDark => _medalDark;

        /// <summary>
        /// The icon laid over it - a deep shade of the same metal, so it still reads as the badge's own.
        /// </summary>
        public Color MedalIcon => _medalIcon;

        /// <summary>
        /// The plate behind this badge once the month has reached it.
        /// </summary>
        public BadgePlate PlateEarned => _plateEarned;

        /// <summary>
        /// The same plate, while the badge is still ahead.
        /// </summary>
        public BadgePlate PlateDisabled => _plateDisabled;

        #endregion

        #region Serialized Fields

        [SerializeField] private BadgeType _type = BadgeType.Bronze;
        [SerializeField] private Sprite _badgeSprite;

        [Tooltip("The light end of the medal's gradient, for medals drawn as a tinted circle rather than a picture (the home screen's badge tile). Kept beside the sprite so a badge's look is defined once, whichever screen draws it.")]
        [SerializeField] private Color _medalLight = Color.white;

        [Tooltip("The dark end of the same gradient. Which way it runs is the medal's own business - only the two colours belong to the badge.")]
        [SerializeField] private Color _medalDark = Color.white;

        [Tooltip("The tint of the category icon drawn on the medal - a deep shade of the badge's own metal, so the icon reads against the gradient under it.")]
        [SerializeField] private Color _medalIcon = Color.white;

        [Tooltip("The plate behind this badge on the stage's ladder once the month has reached it.")]
        [SerializeField] private BadgePlate _plateEarned = new BadgePlate();

        [Tooltip("The same plate while the badge is still ahead - not reached, and not the one being climbed to either.")]
        [SerializeField] private BadgePlate _plateDisabled = new BadgePlate();

        #endregion

        #region Editor Query Properties

        /// <summary>
        /// The key is built from the enum name, so renaming a BadgeType value changes the
        /// localisation term.
        /// </summary>
        public string BadgeNameKey => $"Progression/Badges/{_type}";
        public string BadgeName => BadgeNameKey.GetLocalizedText();

        #endregion
    }

    /// <summary>
    /// Authored art for one of the home screen's ladder plates - the plate itself, and its edge.
    /// </summary>
    [System.Serializable]
    public class BadgePlate
    {
        [Tooltip("The plate itself.")]
        public Color Fill = Color.white;

        [Tooltip("Its edge, drawn as a second procedural image rather than an Outline effect.")]
        public Color Edge = Color.white;
    }
}
