using Globals = General.Globals;
namespace UI.HomeScreen.Panels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using global::General;
    using TimeProvider = global::General.TimeProvider;
    using global::General.Configuration;
    using global::General.Localization;
    using global::General.PlayHistory;
    using global::UI.ActivitySelection;
    using Jaltador.Serializable;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using I2.Loc;

    /// <summary>
    /// The Activity stage: the seven days of the current week, the figures the platform already
    /// keeps about play, and what has been played.
    ///
    /// Everything it draws is read from the local play history - on enter, and again when new
    /// results land while it is on screen.
    /// </summary>
    public class ActivityStageView : HomeScreenPanelStageView
    {
        [Tooltip("Filled from the children in Hierarchy order, which is Monday first - the order the strip is drawn in and the order WeekActivity returns its days in. Reordering the cells in the Hierarchy is what reorders the week.")]
        [SerializeField] private List<WeekDayCellView> _days = new List<WeekDayCellView>();

        [Tooltip("The standing figures beside the strip. Filled from the children, and each one says which figure it draws, so the order they sit in here does not matter.")]
        [SerializeField] private List<ActivityStatView> _stats = new List<ActivityStatView>();

        [Tooltip("The what-you-play rows, filled from the children. As many of the most played activities as there are rows; a row with no activity to show is hidden.")]
        [SerializeField] private List<ActivityRecapEntryView> _recap = new List<ActivityRecapEntryView>();

        [Tooltip("The headers between the rows, filled from the children. One per row, in the same order: the header at a row's index is the one sitting above that row, so only the rows that start a new how-long-ago turn theirs on.")]
        [SerializeField] private List<TimeMarkerView> _timeMarkers = new List<TimeMarkerView>();

        [Tooltip("The banner over the strip celebrating the week so far. Shown once the week has a minute in it, hidden on a week with nothing played yet.")]
        [SerializeField] private GameObject _weekBanner;

        [Tooltip("The banner's \"X of 7 days active\" line.")]
        [SerializeField] private TMP_Text _weekBannerText;

        [Tooltip("Shown in place of the rows until there is a first session to list. Hidden the moment there is one.")]
        [SerializeField] private GameObject _noHistory;

        [Tooltip("Where an activity's icon and display name come from - the same asset the play screen's buttons read.")]
        [SerializeField] private ActivityDataList _activityData;

        [Header("Sub pages")]
        [Tooltip("The exercise history page. Drawn from the same read of the play history the panel itself draws from, so opening it costs nothing beyond the rows.")]
        [SerializeField] private ExerciseHistoryView _exerciseHistory;

        [Tooltip("The calendar page. Fed the same read of the play history, which is where it learns the first month there is anything to look at.")]
        [SerializeField] private CalendarView _calendar;

        [Tooltip("Opens the exercise history from the what-you-play list.")]
        [SerializeField] private Button _allExercisesButton;

        [Tooltip("Opens the month and year calendars from the week strip.")]
        [SerializeField] private Button _fullCalendarButton;

        private WeekActivity _week;
        private ActivityTotals _totals;
        private PlayStreaks _streak;
        private ActivityPlayTotals _played;

        /// <summary>
        /// How many of the most recently played activities the description names.
        /// </summary>
        private const int MostPlayedNamed = 3;

        /// <summary>
        /// The banner's term root. The two lines differ by a word - "day active" and "days
        /// active" - so the line is one of two terms rather than one line with a noun patched
        /// into it.
        /// </summary>
        private const string WeekBannerTermRoot = "HomeScreen/ActivityStage/WeekBanner/";

        /// <summary>
        /// The current language's culture, which dates and numbers are formatted in.
        /// </summary>
        private static CultureInfo Culture => LanguageSaveData.CultureInfoFromLanguage;

        /// <summary>
        /// The abbreviated day name the strip carries, title-cased. The full day name is far too
        /// long for the strip.
        /// </summary>
        public static string ShortDayName(DayOfWeek day, CultureInfo culture)
        {
            // AbbreviatedDayNames is indexed Sunday = 0, the same numbering as DayOfWeek, whatever
            // day the culture starts its week on. Some cultures give lower-case abbreviations, so
            // the name is title-cased to sit the same way in every language.
            return culture.TextInfo.ToTitleCase(culture.DateTimeFormat.AbbreviatedDayNames[(int)day]);
        }

        /// <summary>
        /// Only the calendar day is kept, so date comparisons elsewhere see midnight and a play
        /// earlier today still counts as today.
        /// </summary>
        private static DateTime Today => TimeProvider.LocalNow.Date;

        protected override void Awake()
        {
            base.Awake();

            // Hooked up once in Awake rather than on each show, so repeated shows never stack a
            // second listener on a button.
            _allExercisesButton.onClick.AddListener(OpenExerciseHistory);
            _fullCalendarButton.onClick.AddListener(OpenFullCalendar);
        }

        /// <summary>
        /// The what-you-play list's footer link: a focus move to the exercise history sub-page.
        /// </summary>
        private void OpenExerciseHistory()
        {
            TryFocusSubPage(HomeSubPageId.ActivityExerciseHistory);
        }

        /// <summary>
        /// The week strip's link: a focus move to the calendar sub-page.
        /// </summary>
        private void OpenFullCalendar()
        {
            TryFocusSubPage(HomeSubPageId.ActivityCalendar);
        }

        protected override void OnShown()
        {
            base.OnShown();

            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            // With no history manager there is nothing to listen to; Refresh bails out on its own
            // in that case too.
            if (manager != null)
            {
                manager.OnNewData += Refresh;
            }

            // A language change redraws everything, since the day names, number formats and terms
            // all depend on the culture.
            LocalizationManager.OnLocalizeEvent += Refresh;

            // Draw once now, because the events only fire on later changes.
            Refresh();
        }

        protected override void OnHidden()
        {
            // A hidden panel stops redrawing on new data. OnDestroy repeats the call for a panel
            // destroyed while shown, and removing a handler that was never added is harmless.
            Unsubscribe();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            if (manager != null)
            {
                manager.OnNewData -= Refresh;
            }

            LocalizationManager.OnLocalizeEvent -= Refresh;
        }

        /// <summary>
        /// Reads the play history once and passes the read down. The days and the figures are
        /// computed together from the same results - the strip and the minutes the platform
        /// reports cannot disagree about what a day amounts to.
        /// </summary>
        private void Refresh()
        {
            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            if (manager == null)
            {
                return;
            }

            // A single read feeds the strip, the figures, the rows and both sub pages, so they all
            // describe the same set of results.
            var reader = new PlayHistoryData(manager);
            var results = reader.GetAllActivityResults();
            var days = PlayDays.FromResults(results);
            var week = WeekActivity.Current(days);
            var culture = Culture;

            // Bounded by both lists, so a cell beyond the week's days is left as it was, and so is
            // a day with no cell.
            for (var i = 0; i < _days.Count && i < week.Days.Count; i++)
            {
                var cell = _days[i];

                // A missing cell is skipped without shifting the rest. Index i still matches the
                // same day, so the strip keeps Monday first.
                if (cell == null)
                {
                    continue;
                }

                var day = week.Days[i];
                cell.Set(day, ShortDayName(day.Date.DayOfWeek, culture), culture);
            }

            ShowWeekBanner(week);

            // Built from the same days as the strip, so the figures and the cells agree.
            var totals = ActivityTotals.Current(days);
            var streak = PlayStreaks.Current(days);

            // Kept for Describe, which answers from the most recent refresh rather than reading
            // the history again.
            _week = week;
            _totals = totals;
            _streak = streak;

            foreach (var stat in _stats)
            {
                if (stat == null)
                {
                    continue;
                }

                // Each view is matched to its figure by its Kind, which is why the order of _stats
                // does not matter.
                stat.Set(ActivityStats.For(stat.Kind, totals, streak), culture);
            }

            var played = ActivityPlayTotals.FromResults(results);

            _played = played;

            ShowRecentlyPlayed(played);

            // The sub pages read the same history, so a fresh batch of results lands in them
            // while they are open too.
            if (_exerciseHistory != null)
            {
                _exerciseHistory.Set(_activityData, played, Today, culture);
            }

            if (_calendar != null)
            {
                _calendar.Set(days, Today, culture);
            }
        }

        /// <summary>
        /// The celebratory banner over the strip - shown once the week has a minute in it, so it
        /// appears with the first counted day of a week and stays hidden while the week has
        /// nothing in it to celebrate. It says how many of the seven days were played on, which
        /// is WeekActivity's own DaysActive.
        /// </summary>
        private void ShowWeekBanner(WeekActivity week)
        {
            // A week of only sub-minute play counts as empty here, and the banner stays hidden.
            var shown = week.TotalMinutes >= 1;

            if (_weekBanner != null)
            {
                _weekBanner.SetActive(shown);
            }

            if (!shown || _weekBannerText == null)
            {
                return;
            }

            // The "/7" days is fixed - a week is seven. What varies is the noun going on it, so
            // the word and not the number is selected on.
            var term = WeekBannerTermRoot + (week.DaysActive == 1 ? "DaysActiveOne" : "DaysActiveMany");

            // The 7 is the fixed length of the week. Only DaysActive changes, and it already chose
            // the term above.
            _weekBannerText.text = PanelStoryText.Format(term, week.DaysActive, 7);
        }

        /// <summary>
        /// The what-you-play list: the activities played, newest play first, one row each, with
        /// the headers between them.
        ///
        /// A row with no activity to show is hidden rather than left empty - there may be fewer
        /// activities played than rows. A header is shown above a row only when it is the first
        /// row of its how-long-ago group, so every run of plays under one description is
        /// introduced by exactly one header.
        /// </summary>
        private void ShowRecentlyPlayed(ActivityPlayTotals played)
        {
            var shown = played.MostRecentFirst;
            var today = Today;
            var filled = 0;

            // These three lists run in step: entry n in each describes the same shown row.
            var shownRows = new List<int>();
            var timeFigures = new List<LastPlayedFigure>();
            var times = new List<int>();

            if (_noHistory != null)
            {
                // The empty note depends only on there being no plays at all, not on how many rows
                // ended up filled.
                _noHistory.SetActive(shown.Count == 0);
            }

            foreach (var row in _recap)
            {
                if (row == null)
                {
                    // A missing row still uses up its slot. The activity at that index is not
                    // shown, and the ones after it do not move up a row.
                    filled++;
                    continue;
                }

                // Null both past the end of the list and for an activity missing from
                // _activityData. Either way the row is hidden.
                var data = filled < shown.Count ? DataFor(shown[filled].Module) : null;

                if (data == null)
                {
                    // A row with nothing under it is hidden - including the header that would
                    // have introduced it.
                    row.Hide();
                }
                else
                {
                    row.Set(data, shown[filled].Minutes, shown[filled].LastPlayed, today);
                    row.Show();

                    // Noted for the headers: which row this is, how long ago it was played, and
                    // for how long.
                    shownRows.Add(filled);
                    // The row index is stored, not the position in these lists, so a hidden row in
                    // between does not shift a header onto the wrong row.
                    timeFigures.Add(LastPlayedFigure.ForGroup(shown[filled].LastPlayed, today));
                    times.Add(shown[filled].Minutes);
                }

                filled++;
            }

            // Group.First indexes into the noted lists. ShowTimeMarkers turns it back into a row
            // index through shownRows.
            ShowTimeMarkers(TimeMarkerGroup.From(timeFigures, times), shownRows, shown.Count == 0, today);
        }

        /// <summary>
        /// Lights the time-marker lines against the rows the report showed, and leaves every
        /// other one dark. A line is stated only where a group's first row sits, and on a list
        /// with no activity the first line carries the nothing-yet note instead.
        /// </summary>
        private void ShowTimeMarkers(List<TimeMarkerGroup> groups, List<int> shownRows, bool noHistory, DateTime today)
        {
            // Each group's header sits above the first row the group carries.
            var rowGroup = new Dictionary<int, TimeMarkerGroup>();

            foreach (var group in groups)
            {
                // The key is the row index, which is also the header index, because headers and
                // rows are paired by position.
                rowGroup[shownRows[group.First]] = group;
            }

            for (var marker = 0; marker < _timeMarkers.Count; marker++)
            {
                var line = _timeMarkers[marker];

                if (line == null)
                {
                    continue;
                }

                // With no history, only the first header carries the note. The rest find no group
                // and are hidden.
                if (noHistory && marker == 0)
                {
                    line.SetNothingYet(today);
                    line.Show();

                    continue;
                }

                if (rowGroup.TryGetValue(marker, out var group))
                {
                    line.Set(group);
                    line.Show();
                }
                else
                {
                    line.Hide();
                }
            }
        }

        /// <summary>
        /// One day's results reduced to the line the report would give for it - the date, the
        /// minutes and sessions played, and which activities were played. Read back from the
        /// play history.
        /// </summary>
        /// <param name="movements">
        /// The day's chosen movements, already in their order. Null when none was gathered.
        /// </param>
        public HomeProgressReport.DayLine BuildDayLine(DateTime day, IReadOnlyList<string> movements = null)
        {
            var date = day.Date;
            // The pattern fixes the order of the parts. The culture supplies only the day and
            // month names.
            var dateText = date.ToString("dddd d MMMM yyyy", Culture);
            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            if (manager == null)
            {
                // Without a manager the line still has its date, but with zero figures and no
                // activity lists.
                return new HomeProgressReport.DayLine(dateText, 0, 0, null, null);
            }

            var results = new PlayHistoryData(manager).GetAllActivityResults();
            var days = PlayDays.FromResults(results);

            // Most played that day first, and each activity named once - though the day may
            // have been played across several sessions, the report lists what was played.
            var activities = new List<string>();

            // OnDay keeps only that day's valid results, so the ranking is by the day's minutes,
            // not lifetime ones. The Contains check skips a display name already added, even when
            // it belongs to a different module.
            foreach (var play in ActivityPlayTotals.FromResults(OnDay(results, date)).MostPlayedFirst)
            {
                var data = DataFor(play.Module);

                if (data != null && !activities.Contains(data.DisplayName))
                {
                    activities.Add(data.DisplayName);
                }
            }

            // The minutes and sessions come from PlayDays, the same source as the strip, not from
            // the filtered results.
            return new HomeProgressReport.DayLine(dateText, days.MinutesOn(date), days.SessionsOn(date), activities, movements);
        }

        /// <summary>
        /// One month's results reduced to the line the report would give for it, read back from
        /// the play history like every other month the platform keeps.
        /// </summary>
        public HomeProgressReport.MonthLine BuildMonthLine(DateTime month)
        {
            var title = StageDescriptionText.Month(month);
            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            if (manager == null)
            {
                return new HomeProgressReport.MonthLine(title, 0, 0);
            }

            var days = PlayDays.FromResults(new PlayHistoryData(manager).GetAllActivityResults());
            var figures = MonthActivity.For(month, days, Today);

            return new HomeProgressReport.MonthLine(title, figures.ActiveDays, figures.TotalMinutes);
        }

        /// <summary>
        /// The valid results recorded on one calendar day, of any module, kept whole rather than
        /// counted.
        /// </summary>
        internal static List<HomeResult> OnDay(IReadOnlyList<HomeResult> results, DateTime date)
        {
            var day = new List<HomeResult>();

            foreach (var result in results)
            {
                // Null results, and results shorter than ValidResultTime, are never counted as a
                // day's play.
                if (result == null || result.TimeToSuccess < PlayHistoryData.ValidResultTime)
                {
                    continue;
                }

                // This is exact DateTime equality, so date must be a bare date; BuildDayLine
                // passes day.Date.
                if (result.LocalResultDate == date)
                {
                    day.Add(result);
                }
            }

            return day;
        }

        /// <summary>
        /// Puts the calendar sub-page on the month the given day sits in, whether or not that
        /// page has been opened. False when there is no calendar to show it.
        /// </summary>
        public bool TryShowMonthOf(DateTime day)
        {
            // The && keeps ShowMonthOf from being reached when there is no calendar.
            return _calendar != null && _calendar.ShowMonthOf(day);
        }

        private ActivityTileData DataFor(ModuleType module)
        {
            if (_activityData == null)
            {
                return null;
            }

            // The first matching entry wins when a module is listed twice. Null when it is not
            // listed at all.
            return _activityData.TileDataList.FirstOrDefault(data => data != null && data.Type == module);
        }

        /// <summary>
        /// Names what the page holds: the panel itself, or one of its two sub pages.
        /// </summary>
        public override string Describe(HomeSubPageId page)
        {
            switch (page)
            {
                case HomeSubPageId.ActivityExerciseHistory:
                    return ActivityStageDescription.Exercises(
                        _played == null ? 0 : _played.MostPlayedFirst.Count,
                        MostPlayedNames());

                case HomeSubPageId.ActivityCalendar:
                    // Checked here because CalendarSpan dereferences _calendar without checking.
                    return _calendar == null ? string.Empty : ActivityStageDescription.Calendar(CalendarSpan());

                default:
                    return ActivityStageDescription.Panel(_week, _totals, _streak, MostPlayedNames());
            }
        }

        private ActivityStageDescription.CalendarSpan CalendarSpan()
        {
            var figures = _calendar.VisibleFigures;

            return new ActivityStageDescription.CalendarSpan(
                _calendar.Range == CalendarRange.Year
                    ? _calendar.VisibleYear.ToString(CultureInfo.InvariantCulture)
                    : StageDescriptionText.Month(_calendar.VisibleMonth),
                figures.ActiveDays,
                figures.TotalMinutes);
        }

        /// <summary>
        /// The few the panel itself names, in the order the panel lists them, each with its
        /// minutes.
        /// </summary>
        private List<string> MostPlayedNames()
        {
            var named = new List<string>();

            if (_played == null)
            {
                return named;
            }

            // Names follow the rows' own order, newest play first, capped at MostPlayedNamed. An
            // activity missing from _activityData is dropped, so fewer than three can come back.
            var shown = _played.MostRecentFirst;

            for (var i = 0; i < shown.Count && i < MostPlayedNamed; i++)
            {
                var data = DataFor(shown[i].Module);

                if (data != null)
                {
                    named.Add(data.DisplayName + " " + StageDescriptionText.Minutes(shown[i].Minutes));
                }
            }

            return named;
        }


        /// <summary>
        /// The week, the minutes, the streak, and the activities - the seven days and the
        /// figures the platform already keeps about play - and, when asked for, the months.
        /// </summary>
        public override void Contribute(HomeProgressGathering gathering)
        {
            var manager = Globals.Singleton<PlayHistoryManager>.Instance;

            if (manager == null)
            {
                return;
            }

            var wantActivity = gathering.Wants(HomeProgressReport.Topic.Activity);
            var wantCalendar = gathering.Wants(HomeProgressReport.Topic.Calendar);

            // Neither topic wanted means the history is not read at all.
            if (!wantActivity && !wantCalendar)
            {
                return;
            }

            var results = new PlayHistoryData(manager).GetAllActivityResults();
            var days = PlayDays.FromResults(results);

            if (wantActivity)
            {
                ContributeActivity(gathering, results, days);
            }

            if (wantCalendar)
            {
                ContributeMonths(gathering, days);
            }
        }

        private void ContributeActivity(HomeProgressGathering gathering, IReadOnlyList<HomeResult> results, PlayDays days)
        {
            var week = WeekActivity.Current(days);
            var totals = ActivityTotals.Current(days);
            var streak = PlayStreaks.Current(days);
            var named = new List<string>();

            foreach (var day in week.Days)
            {
                // Days still to come this week are left out rather than listed as zero minutes.
                if (day.IsFuture)
                {
                    continue;
                }

                named.Add(StageDescriptionText.Day(day.Date)
                    + " " + StageDescriptionText.Minutes(day.Minutes)
                    + (day.IsToday ? " (today)" : ""));
            }

            gathering.Week = new HomeProgressReport.WeekLines(StageDescriptionText.List(named));

            gathering.Minutes = new HomeProgressReport.MinuteLines(
                totals.Week.Minutes, totals.Week.AverageMinutes,
                totals.Month.Minutes, totals.Month.AverageMinutes,
                totals.YearMinutes, totals.LifetimeMinutes);

            gathering.RunningDays = streak.Days.Running;
            gathering.BestDays = streak.Days.Best;
            // Set only after a successful read, so a report without a manager never claims
            // activity.
            gathering.HasActivity = true;

            var played = ActivityPlayTotals.FromResults(results);
            var today = Today;

            foreach (var play in played.MostPlayedFirst)
            {
                var data = DataFor(play.Module);

                if (data == null)
                {
                    continue;
                }

                gathering.Played.Add(new HomeProgressReport.ActivityLine(
                    data.DisplayName, play.Minutes, play.Sessions, (int)(today - play.LastPlayed.Date).TotalDays));
            }
        }

        /// <summary>
        /// The months from the current one back to the first one played, most recent first. A
        /// month with no active days carries no line, since there is nothing in it worth
        /// reporting.
        /// </summary>
        private void ContributeMonths(HomeProgressGathering gathering, PlayDays days)
        {
            var today = Today;
            var months = CalendarMonths.From(days, today);

            if (!months.HasPlayed)
            {
                return;
            }

            // Walks back one month at a time, including both ends. With March current and January
            // first, it visits March, February, January.
            for (var month = months.Current; month >= months.First; month = month.AddMonths(-1))
            {
                var figures = MonthActivity.For(month, days, today);

                // Months inside the range that have no active days are skipped, so the list can
                // have gaps.
                if (figures.ActiveDays > 0)
                {
                    gathering.Months.Add(new HomeProgressReport.MonthLine(
                        StageDescriptionText.Month(month), figures.ActiveDays, figures.TotalMinutes));
                }
            }
        }
    }
}
