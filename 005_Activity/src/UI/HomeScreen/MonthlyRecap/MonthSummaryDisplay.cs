/*
 * Fills the monthly recap summary from one month's badge history. Each of the four category badges
 * gets both the general sprite for its badge type and the category's own sprite for that type.
 * Localization parameters then give how many badges share the highest type, with the matching
 * plural suffix and French article. Another parameter gives the month's total exercise minutes,
 * summed from the TimeToSuccess of that month's activity results.
 */
using System;
using System.Linq;
using General;
using General.Badges;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using I2.Loc;
using UnityEngine;
namespace UI.HomeScreen.MonthlyRecap
{
	public class MonthSummaryDisplay : MonoBehaviour
	{
		[SerializeField]
		private BadgeDataList _badgeData;
		[SerializeField]
		private Badge _cognitiveBadge;
		[SerializeField]
		private Badge _armsBadge;
		[SerializeField]
		private Badge _coreBadge;
		[SerializeField]
		private Badge _legsBadge;
		[SerializeField]
		private LocalizationParamsManager _localizationParams;

		public void SetContent (BadgeMonthHistory prevMonth)
		{
			var cogBadge = prevMonth.GetBadgeForCategory (BadgeCategory.Cognitive);
			_cognitiveBadge.SetBadge (
				_badgeData.GetDataForBadge (cogBadge.BadgeType).Sprite,
				_badgeData.GetDataForCategory (BadgeCategory.Cognitive).GetSprite (cogBadge.BadgeType));

			var armsBadge = prevMonth.GetBadgeForCategory (BadgeCategory.Arms);
			_armsBadge.SetBadge (
				_badgeData.GetDataForBadge (armsBadge.BadgeType).Sprite,
				_badgeData.GetDataForCategory (BadgeCategory.Arms).GetSprite (armsBadge.BadgeType));

			var coreBadge = prevMonth.GetBadgeForCategory (BadgeCategory.Core);
			_coreBadge.SetBadge (
				_badgeData.GetDataForBadge (coreBadge.BadgeType).Sprite,
				_badgeData.GetDataForCategory (BadgeCategory.Core).GetSprite (coreBadge.BadgeType));

			var legsBadge = prevMonth.GetBadgeForCategory (BadgeCategory.Legs);
			_legsBadge.SetBadge (
				_badgeData.GetDataForBadge (legsBadge.BadgeType).Sprite,
				_badgeData.GetDataForCategory (BadgeCategory.Legs).GetSprite (legsBadge.BadgeType));

			// Max compares enum values by their underlying numbers, and it throws if Badges is
			// empty.
			var highestBadge = prevMonth.Badges.Max (b => b.BadgeType);
			// If two badges share the top type, NUM_BADGES is "2" and PLURALIZE is "s"; a single
			// one leaves PLURALIZE empty.
			var numHighestBadges = prevMonth.Badges.Count (b => b.BadgeType == highestBadge);
			var data = _badgeData.GetDataForBadge (highestBadge);
			
			_localizationParams.SetParameterValue ("NUM_BADGES", numHighestBadges.ToString (), true);
			_localizationParams.SetParameterValue ("PLURALIZE", numHighestBadges > 1 ? "s" : "", true);
			_localizationParams.SetParameterValue ("BADGE_TYPE", data.BadgeNameKey, true);

			// Bronze and Diamond take "de "; every other type takes "d'".
			string frenchSpecial = highestBadge == BadgeType.Bronze || highestBadge == BadgeType.Diamond ? "de " : "d'";
			_localizationParams.SetParameterValue ("FRENCH_SPECIAL", frenchSpecial, true);
			
			// Exercise time
			{
				var totalPlayTime = GetTotalPlayTime (prevMonth.Month, prevMonth.Year);
				// Minutes are rounded to the nearest whole number, so 90.6 becomes 91.
				var totalMinutes = Mathf.RoundToInt ((float) totalPlayTime.TotalMinutes);
				_localizationParams.SetParameterValue ("TOTAL_EXERCISE", totalMinutes.ToString (), true);
			}
		}

		private TimeSpan GetTotalPlayTime (Month month, int year)
		{
			var playData = new PlayHistoryData (Singleton<PlayHistoryManager>.Instance);
			// Sums TimeToSuccess over the month's results, giving zero when there are none.
			return playData.GetActivityResultsForMonth (month, year).Aggregate (TimeSpan.Zero, (current, m) => current + m.TimeToSuccess);
		}
	}
}
