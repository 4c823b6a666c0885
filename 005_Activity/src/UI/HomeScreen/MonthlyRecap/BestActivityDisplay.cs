/*
 * Shows the one activity played longest in a given month. It reads that month's results from the
 * play history and merges them by main module type. It adds up each group's time to success and
 * fills the icon and three localization parameters from the largest total. A month with no results
 * hides the whole display instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.ActivitySelection;
using General;
using General.Configuration;
using General.PlayHistory;
using Jaltador.Serializable;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Globals = General.Globals;

namespace UI.HomeScreen.MonthlyRecap
{
    public class BestActivityDisplay : MonoBehaviour
    {
        [SerializeField] private ActivityDataList _activityData;
        [SerializeField] private Image _activityIcon;
        [SerializeField] private LocalizationParamsManager _localizationParams;

        /// <summary>
        /// Nothing is cached, so each call builds a fresh play history reader and totals the month
        /// again.
        /// </summary>
        public void SetContent(BadgeMonthHistory prevMonth)
        {
            MonthActivityTotal bestActivity = GetMostPlayedActivity(prevMonth.Month, prevMonth.Year);

            if(bestActivity == null)
            {
                // With no results there is no winner, so the display is switched off rather than
                // left showing what an earlier call put in it.
                gameObject.SetActive(false);
                return;
            }

            ActivityTileData data = _activityData.GetDataForModule(bestActivity.ModuleType);
            _activityIcon.sprite = data.ActivityIcon;
            _localizationParams.SetParameterValue("ACTIVITY_NAME", data.DisplayNameKey);
            _localizationParams.SetParameterValue("ACTIVITY_ACTION", data.ActionKey);

            // Total minutes are rounded to the nearest whole number, so 89.6 minutes reads as 90,
            // and anything well under half a minute reads as 0.
            int minutes = Mathf.RoundToInt((float)bestActivity.PlayTime.TotalMinutes);
            _localizationParams.SetParameterValue("DURATION", minutes.ToString());
        }

        private MonthActivityTotal GetMostPlayedActivity(Month month, int year)
        {
            PlayHistoryData data = new PlayHistoryData(Globals.Singleton<PlayHistoryManager>.Instance);
            List<HomeResult> activities = data.GetActivityResultsForMonth(month, year);

            List<MonthActivityTotal> playTimes = new List<MonthActivityTotal>();
            foreach (HomeResult activity in activities)
            {
                // Both the stored total and the incoming result are reduced to their main module
                // type before comparing, so results whose module types share a main type add into
                // one total.
                MonthActivityTotal total = playTimes.FirstOrDefault(t => ModuleTypeHelper.GetMainModuleType(t.ModuleType) == ModuleTypeHelper.GetMainModuleType(activity.ModuleType));
                if (total == null)
                {
                    total = new MonthActivityTotal()
                    {
                        ModuleType = ModuleTypeHelper.GetMainModuleType(activity.ModuleType)
                    };
                    playTimes.Add(total);
                }

                // MonthActivityTotal is a class, so this adds to the entry already held in
                // playTimes rather than to a copy.
                total.PlayTime += activity.TimeToSuccess;
            }

            // The longest total wins. OrderByDescending is stable, so on a tie the activity met
            // first in the results stays first. An empty month gives null here.
            return playTimes.OrderByDescending(t => t.PlayTime).FirstOrDefault();
        }

        private class MonthActivityTotal
        {
            public ModuleType ModuleType;
            public TimeSpan PlayTime;
        }
    }
}
