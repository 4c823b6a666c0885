using General;
using General.Badges;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// What a rung of the ladder is written with, wide or narrow - the medal, the
    /// category's mark on it, and the badge's name.
    ///
    /// The name is written rather than carried by a Localize component, because the
    /// badge a renderer shows moves with the rung.
    /// </summary>
    public abstract class BadgeRungView : ValvotixMonoBehaviour
    {
        [Tooltip("The medal. Whatever sits on it in the prefab is a mock-up the first draw overwrites.")]
        [SerializeField] private BadgeMedalView _badge;

        [Tooltip("The category's white icon on the medal - core, legs, arms or cognitive. " +
                 "Optional: without one, or without an icon on the category's data, the " +
                 "medal shows whatever the prefab was authored with.")]
        [SerializeField] private Image _categoryIcon;

        [Tooltip("The badge's name. Written rather than carrying a Localize, because the term moves " +
                 "with the rung: this renderer draws whichever badge it is handed.")]
        [SerializeField] private TMP_Text _name;

        protected void SetBadge(BadgeRung rung, BadgeCategory category, BadgeDataList data)
        {
            // One BadgeData supplies the medal, the icon colour and the name, so the three always
            // describe the same badge.
            BadgeData badge = data.GetDataForBadge(rung.Badge);

            _badge.Show(badge);

            // The category's mark on the medal, in the medal's icon colour.
            if (_categoryIcon != null)
            {
                // The icon is tinted even when the category has no sprite, leaving the authored
                // icon in the badge's colour.
                _categoryIcon.color = badge.MedalIcon;

                Sprite icon = data.GetDataForCategory(category).Icon;
                if (icon != null)
                {
                    _categoryIcon.sprite = icon;
                }
            }

            // Written on every draw, because a renderer can show a different badge from one draw
            // to the next.
            _name.text = badge.BadgeName;
        }

        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);
    }
}
