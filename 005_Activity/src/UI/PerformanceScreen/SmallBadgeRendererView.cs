using General.Extensions;
using General.Badges;
using General.UI;
using UI.HomeScreen.Panels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerformanceScreen
{
    public class SmallBadgeRendererView : BadgeRungView
    {
        // The checkmark drawn on a rung the month has reached, with its backing.
        [Tooltip("The checkmark drawn on a rung the month has reached, with its backing.")]
        [SerializeField] private GameObject _checkmark;

        // The lock drawn on a rung still ahead, with its backing. Shown exactly when the checkmark
        // is not.
        [Tooltip("The lock drawn on a rung still ahead, with its backing. Shown exactly when the " +
            "checkmark is not.")]
        [SerializeField] private GameObject _locked;

        // The plate behind the rung. A Graphic rather than the procedural image it happens to be,
        // since all this asks of it is a colour.
        [Header("The plate")]
        [Tooltip("The plate behind the rung. A Graphic rather than the procedural image it happens " +
            "to be, since all this asks of it is a colour.")]
        [SerializeField] private Graphic _background;

        // The plate's edge - a second procedural image rather than an Outline effect, so it is drawn
        // with the same rounding as the plate and coloured the same way.
        [Tooltip("The plate's edge - a second procedural image rather than an Outline effect, so it " +
            "is drawn with the same rounding as the plate and coloured the same way.")]
        [SerializeField] private Graphic _border;

        public void Set(BadgeRung rung, BadgeCategory category, BadgeDataList data)
        {
            SetBadge(rung, category, data);

            _checkmark.SetActive(rung.IsEarned);
            // The lock and checkmark are always opposite, so exactly one shows.
            _locked.SetActive(!rung.IsEarned);

            // The plate tells earned from yet-to-earn at a glance.
            BadgeData badgeData = data.GetDataForBadge(rung.Badge);
            // Earned and unearned rungs take different plates from the badge's data, so its
            // colours come from there rather than the view.
            BadgePlate plate = rung.IsEarned ? badgeData.PlateEarned : badgeData.PlateDisabled;
            _background.color = plate.Fill;
            _border.color     = plate.Edge;

            // Shown last, after its state is set, so the rung never appears with the previous
            // rung's look.
            Show();
        }
    }
}
