/*
 * Shows the previous month's badge with the most accumulated time: its sprite, its category's
 * icon, and localization parameters for the category name, its isolated variant and the duration
 * in whole minutes.
 */
using System.Linq;
using UnityEngine;
using General.Badges;
using Jaltador.Serializable;
using UnityEngine.UI;

public class BestBadgeDisplay : MonoBehaviour
{
	[SerializeField]
	private BadgeDataList _badgeData;
	[SerializeField]
	private Image _badgeImage;
	[SerializeField]
	private Image _categoryIcon;
	[SerializeField]
	private I2.Loc.LocalizationParamsManager _localizationParams;

	private const string IsolateSuffix = "_Isolated";

	public void SetContent(BadgeMonthHistory prevMonth)
	{
		// OrderByDescending is stable, so on a tie the earlier badge in the list wins; First
		// throws if the month has no badges.
		var badge = prevMonth.Badges
			.OrderByDescending(b => b.TotalTime)
			.First();

		_badgeImage.sprite = _badgeData.GetDataForBadge(badge.BadgeType).Sprite;
		
		var categoryData = _badgeData.GetDataForCategory(badge.BadgeCategory);
		_categoryIcon.sprite = categoryData.GetSprite(badge.BadgeType);

		var categoryNameKey = categoryData.CategoryNameKey;
		_localizationParams.SetParameterValue("BADGE_CATEGORY", categoryNameKey, true);
		_localizationParams.SetParameterValue("BADGE_CATEGORY_ISOLATED", categoryNameKey + IsolateSuffix, true);

		// TotalMinutes is rounded to the nearest whole minute, e.g. 12 min 40 s (12.67) becomes
		// 13.
		var minutes = Mathf.RoundToInt((float)badge.TotalTime.TotalMinutes);
		_localizationParams.SetParameterValue("DURATION", minutes.ToString(), true);
	}
}
