/*
 * Holds one badge category's authored art as an asset: a sprite for each badge level, one category
 * icon and the category's localization key. Callers pick a level's sprite through GetSprite and
 * read Icon separately. Nothing here changes at runtime.
 */
using General.Extensions;
using UnityEngine;

namespace General.Badges
{
    [CreateAssetMenu(menuName = "Jaltador/Badges/BadgeCategoryData")]
    public class BadgeCategoryData : ScriptableObject
    {
        #region Serialized Fields

        [SerializeField] private BadgeCategory _category;
        [SerializeField] private Sprite _whiteSprite;
        [SerializeField] private Sprite _bronzeSprite;
        [SerializeField] private Sprite _silverSprite;
        [SerializeField] private Sprite _goldSprite;
        [SerializeField] private Sprite _platinumSprite;
        [SerializeField] private Sprite _diamondSprite;
        [Tooltip("The category's plain white icon - a foot for legs, and so on - drawn on the home screen's ladder medals. One icon whatever the badge, since the medal's own colours now say which badge it is. Left empty, a medal keeps whatever icon its prefab was authored with.")]
        [SerializeField] private Sprite _icon;

        #endregion

        #region Properties
        
        public BadgeCategory Category => _category;

        /// <summary>
        /// The category's white icon, or null when none is set - and then the caller leaves the medal's own icon alone.
        /// </summary>
        public Sprite Icon => _icon;

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps each listed BadgeType case to its own sprite field. A value with no case throws
        /// ArgumentOutOfRangeException rather than returning null, but an unassigned field still
        /// comes back as null.
        /// </summary>
        public Sprite GetSprite(BadgeType level)
        {
            return level switch
            {
                BadgeType.New => _whiteSprite,
                BadgeType.Bronze => _bronzeSprite,
                BadgeType.Silver => _silverSprite,
                BadgeType.Gold => _goldSprite,
                BadgeType.Platinum => _platinumSprite,
                BadgeType.Diamond => _diamondSprite,
                _ => throw new System.ArgumentOutOfRangeException(nameof(level), level, null)
            };
        }

        #endregion

        #region Editor Query Properties

        /// <summary>
        /// Built from the enum name, so Legs gives Progression/Badges/Legs. CategoryName passes
        /// that key to GetLocalizedText on every read.
        /// </summary>
        public string CategoryNameKey => $"Progression/Badges/{_category}";
        public string CategoryName => CategoryNameKey.GetLocalizedText();

        #endregion
    }
}
