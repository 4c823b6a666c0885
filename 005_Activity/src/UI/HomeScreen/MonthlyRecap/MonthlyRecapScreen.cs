/*
 * Shows the monthly recap. CreateMonthlyRecap sets the month and year parameters, hands the month
 * history to three display components, then asks the activity select controller to show the recap.
 * When an AI agent is active, the agent is told the summary opened and receives CloseRecap as its
 * close callback. _aiSummaryActive records that so the agent is notified on close. CloseRecap,
 * from the button or the agent, marks the recap as read and returns to the home menu.
 */
using System.Linq;
using AIAgent;
using General.Badges;
using General.Globals;
using Jaltador.Serializable;
using I2.Loc;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.UI;
namespace UI.HomeScreen.MonthlyRecap
{
	public class MonthlyRecapScreen : MonoBehaviour
	{
		[SerializeField]
		private ActivitySelectController _activitySelectController;
		[SerializeField]
		private LocalizationParamsManager _dateParams;
		private const string MonthsKeyFormat = "Common/Months/{0}";

		[SerializeField]
		private BestBadgeDisplay _bestBadge;
		[SerializeField]
		private BestActivityDisplay _bestActivity;
		[SerializeField]
		private MonthSummaryDisplay _monthSummary;
		[SerializeField]
		private Button _continueButton;
		
		public static bool ShouldShowRecap (BadgeMonthHistory prevMonth)
		{
			// A recap is worth showing only if at least one badge has a type above the enum's zero
			// value.
			return prevMonth.Badges.Any (b => b.BadgeType > 0);
		}

		private void Awake ()
		{
			_continueButton.onClick.AddListener (CloseRecap);
		}

		public void CreateMonthlyRecap (BadgeMonthHistory prevMonth)
		{
			// MONTH receives a localization key built from the month's enum name; a value named
			// March would give "Common/Months/March".
			_dateParams.SetParameterValue ("MONTH", string.Format (MonthsKeyFormat, prevMonth.Month), true);
			_dateParams.SetParameterValue ("YEAR", prevMonth.Year.ToString (), true);
			
			_bestBadge.SetContent (prevMonth);
			_bestActivity.SetContent (prevMonth);
			_monthSummary.SetContent (prevMonth);

			_activitySelectController.ShowMonthlyRecap ();

			if (AIAgentManager.IsAgentActive)
			{
				Singleton<AIAgentManager>.Instance.HandleMonthlyBadgeSummaryOpened(
					"You've completed a monthly badge set! Here are some of your accomplishments. " +
					"Take it all in and let me know when you'd like to close it.",
					"Audio/AIAgent/MonthlyBadgeSummaryIntro",
					CloseRecap);
				_aiSummaryActive = true;
			}
		}

		private void CloseRecap ()
		{
			// The flag makes the agent's close notification happen once, and only after an
			// agent-opened summary, even if both the button and the agent call CloseRecap.
			if (_aiSummaryActive)
			{
				Singleton<AIAgentManager>.Instance.HandleMonthlyBadgeSummaryClosed();
				_aiSummaryActive = false;
			}

			// Mark that the user has viewed the Monthly Recap screen
			SingletonC<BadgeManager>.Instance.MarkReadMonthlyRecap();

			_activitySelectController.ShowHomeMenu ();
		}

		/// <summary>
		/// Set only when an agent was told the summary opened, and cleared after it is told the
		/// summary closed.
		/// </summary>
		private bool _aiSummaryActive;
	}
}
