using System;
using System.Collections.Generic;
using General.Configuration;
using General.PlayHistory;
using Jaltador.Serializable;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Milestones worth reporting on the summary, judged from what the player's record has just
    /// become.
    /// </summary>
    public readonly struct ActivityMoments
    {
        /// <summary>
        /// Step between session marks once the last entry of SessionMarks (500) is passed: 750,
        /// 1000, 1250 and so on count, 600 does not.
        /// </summary>
        private const int SessionStepPastMarks = 250;
        private const string ActivityTitleTerm = "GameInfo/{0}Title";

        /// <summary>How many days this month the day just played is the first of; 0 for none.</summary>
        public int MonthDays { get; }

        /// <summary>The activity brought to a session-count mark this session, or null.</summary>
        public string ActivityTerm { get; }

        public int Sessions { get; }

        public ActivityMoments(int monthDays, string activityTerm = null, int sessions = 0)
        {
            MonthDays = monthDays;
            ActivityTerm = activityTerm;
            Sessions = sessions;
        }

        public bool HasMonthDays => MonthDays > 0;
        public bool HasSessions => !string.IsNullOrEmpty(ActivityTerm) && Sessions > 0;

        /// <summary>
        /// The moments to report after a session today. Without a counted result today there is
        /// nothing to report.
        /// </summary>
        public static ActivityMoments After(IReadOnlyList<HomeResult> results, DateTime today, bool afterActivity)
        {
            if (!afterActivity || results == null || results.Count == 0)
            {
                return default;
            }
            var latest = results[0];
            if (latest == null || latest.LocalResultDate != today.Date || !Counts(latest))
            {
                return default;
            }

            var activity = ModuleTypeHelper.GetMainModuleType(latest.ModuleType);
            // A set, so several sessions on one day count that day once toward the month total.
            var monthDays = new HashSet<DateTime>();
            int monthDay = 0;
            int sessions = 0;
            foreach (var result in results)
            {
                if (result == null || !Counts(result))
                {
                    continue;
                }
                var local = result.LocalResultDate;
                if (local.Year == today.Year && local.Month == today.Month)
                {
                    monthDays.Add(local);
                }
                // Counts today's counted sessions; if more than one, today's month-day mark was
                // already reported on an earlier session.
                if (local == today.Date)
                {
                    monthDay++;
                }
                if (ModuleTypeHelper.GetMainModuleType(result.ModuleType) == activity)
                {
                    sessions++;
                }
            }

            // A month-day mark is reported only for the first counted session of today.
            int firstOfMonth = monthDay == 1 && Array.IndexOf(MonthDayMarks, monthDays.Count) >= 0
                ? monthDays.Count
                : 0;

            // A module whose main type is 0 never gets a session mark. Sessions is reported as 0
            // whenever no term is set, keeping HasSessions false.
            string term = (int)activity != 0 && IsSessionMark(sessions)
                ? string.Format(ActivityTitleTerm, activity) : null;
            return new ActivityMoments(firstOfMonth, term, term == null ? 0 : sessions);
        }

        /// <summary>Five, ten, twenty-five, fifty, seventy-five, one hundred, one hundred and fifty,
        /// two hundred, two hundred and fifty, five hundred, then every two hundred and fifty.</summary>
        public static bool IsSessionMark(int sessions)
        {
            // Zero and negative counts are never a mark, so 0 % 250 cannot pass the step rule.
            if (sessions <= 0)
            {
                return false;
            }
            if (Array.IndexOf(SessionMarks, sessions) >= 0)
            {
                return true;
            }
            return sessions > SessionMarks[SessionMarks.Length - 1] && sessions % SessionStepPastMarks == 0;
        }

        /// <summary>
        /// A result counts only when TimeToSuccess reaches PlayHistoryData.ValidResultTime; shorter
        /// results add to no month day or session total.
        /// </summary>
        private static bool Counts(HomeResult result) =>
            result.TimeToSuccess >= PlayHistoryData.ValidResultTime;

        private static readonly int[] MonthDayMarks = { 5, 10, 15, 20, 25 };
        private static readonly int[] SessionMarks = { 5, 10, 25, 50, 75, 100, 150, 200, 250, 500 };
    }
}
