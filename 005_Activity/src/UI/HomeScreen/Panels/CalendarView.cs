using System;
using System.Collections.Generic;
using General;
using General.PlayHistory;
using GlobalBehaviours.Debugging;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// The calendar panel: a month of days, or a year of months, and whichever range it is on.
	/// </summary>
	public class CalendarView : ValvotixMonoBehaviour
	{
		[Header("Navigation")]
		[Tooltip("Back one span. Dead at the start of the range - there is nothing before the first month the user ever played in that could have " +
		         "anything on it.")]
		[SerializeField, FormerlySerializedAs("_previousMonthButton")]
		private Button _previousButton;
		[Tooltip("Named for the span it would move to rather than for the direction it moves in.")]
		[SerializeField, FormerlySerializedAs("_previousMonthLabel")]
		private TMP_Text _previousLabel;

		[Tooltip("The span being looked at. A label rather than a button - it states where the user is and offers nothing.")]
		[SerializeField, FormerlySerializedAs("_visibleMonthLabel")]
		private TMP_Text _visibleLabel;

		[Tooltip("Forward one span. Dead on the month or year being lived in, because the panel never speaks about a span that has not happened.")]
		[SerializeField, FormerlySerializedAs("_nextMonthButton")]
		private Button _nextButton;
		[SerializeField, FormerlySerializedAs("_nextMonthLabel")]
		private TMP_Text _nextLabel;

		[Header("Range")]
		[Tooltip("A month of days. One of a pair in a toggle group - whichever is on decides the range, and the group is what stops both being off.")]
		[SerializeField] private Toggle _monthToggle;
		[Tooltip("A year of months.")]
		[SerializeField] private Toggle _yearToggle;

		[Header("The month")]
		[Tooltip("The month grid, shown while the range is a month.")]
		[SerializeField] private GameObject _monthDrawing;
		[Tooltip("How walking to another month looks. Without one the grid changes instantly.")]
		[SerializeField] private CalendarDrawingTransition _monthTransition;

		[Header("The year")]
		[Tooltip("The year's twelve months, shown while the range is a year.")]
		[SerializeField] private GameObject _yearDrawing;
		[Tooltip("How walking to another year looks. Its own component rather than the month's, because a transition parks its drawing back at that " +
		         "drawing's own place.")]
		[SerializeField] private CalendarDrawingTransition _yearTransition;

		[Header("Figures")]
		[Tooltip("The four figures beside the drawing. Filled from the children, and each one says which figure it draws, so the order they sit in " +
		         "here does not matter.")]
		[SerializeField] private List<CalendarStatView> _stats = new List<CalendarStatView> {};

		[Tooltip("The grid, filled from the children in Hierarchy order - row by row, Monday first. Reordering the rows or the squares in them is " +
		         "what reorders the month.")]
		[SerializeField] private List<CalendarMonthDayView> _days = new List<CalendarMonthDayView> {};

		[Tooltip("The day names over the grid's columns, filled from the children of WeekdayLabels in Hierarchy order - Monday first, like the " +
		         "grid. Written from the language's culture, so whatever text they were authored with is overwritten.")]
		[SerializeField] private List<TMP_Text> _weekdayLabels = new List<TMP_Text> {};

		[Tooltip("The twelve, filled from the children in Hierarchy order - row by row, January first. Reordering the rows or the squares in them " +
		         "is what reorders the year.")]
		[SerializeField] private List<CalendarYearMonthView> _yearMonths = new List<CalendarYearMonthView> {};

		[Header("Debug")]
		[Tooltip("How far back the calendar will go while debug mode is on, whatever the history says - a fresh account is otherwise a single month " +
		         "with both arrows dead, and there is no way to reach a past month to build a test case in it. Zero is the shipped behaviour, and is " +
		         "what every user gets.")]
		[SerializeField] private int _debugMonthsBack = 24;

		private CalendarMonths _months;
		private DateTime _visibleMonth;
		private PlayDays _playDays;
		private DateTime _today;

		/// <summary>
		/// Set while this panel switches the toggles itself - a month chosen from the year's grid, opening always in the month's range - so the
		/// toggles' change notifications do not redraw the panel midway through drawing it. While this is set the notification is a no-op.
		/// </summary>
		private bool _settingRange;

		private const int DaysInWeek = 7;

		/// <summary>
		/// "June 2025" - a month name and the year together, for a month the current year does not contain. Written as a sentence rather than two
		/// terms so that a language whose order, or whose way of joining things, differs can do so without the code inventing the join.
		/// </summary>
		public const string MonthWithYearTerm = "HomeScreen/ActivityStage/Calendar/MonthWithYear";

		public CalendarRange Range
		{
			// If no year toggle is wired, the range is always a month.
			get { return _yearToggle != null && _yearToggle.isOn ? CalendarRange.Year : CalendarRange.Month; }
		}

		/// <summary>The month being looked at.</summary>
		public DateTime VisibleMonth
		{
			get { return _visibleMonth; }
		}

		/// <summary>The figures on screen.</summary>
		public CalendarFigures VisibleFigures { get; private set; }

		/// <summary>The year of the month being looked at.</summary>
		public int VisibleYear
		{
			get { return _visibleMonth.Year; }
		}

		protected override void Awake()
		{
			base.Awake();
			// Listeners are added here and never removed. Awake runs once per instance, so this
			// does not add them twice.
			_previousButton.onClick.AddListener(GoBack);
			_nextButton.onClick.AddListener(GoForward);
			_monthToggle.onValueChanged.AddListener(OnRangeChanged);
			_yearToggle.onValueChanged.AddListener(OnRangeChanged);

			// Each of the twelve calls back with its own month, so this panel never has to ask a square what it shows.
			foreach (var month in _yearMonths)
			{
				if (month != null)
				{
					// Null squares are skipped, so a gap in the list does not stop the others
					// being wired.
					month.Chosen += OpenMonth;
				}
			}
		}

		public void Set(PlayDays days, DateTime today, System.Globalization.CultureInfo culture)
		{
			// A null culture falls back to the invariant culture, so number and name formatting
			// never meets a null.
			_culture = culture ?? System.Globalization.CultureInfo.InvariantCulture;
			_playDays = days;
			// Only the date is kept, so the time of day cannot move which month counts as current.
			_today = today.Date;

			// The range has to be rebuilt before drawing, because Draw reads _months and the
			// clamped _visibleMonth.
			RebuildRange();
			Draw();
		}

		/// <summary>
		/// The span the panel may show: from the first month anything was played in (or <see cref="DebugMonthsBack"/> further back, in debug
		/// mode), through the month being lived in. The view's own date is clamped into it, so the user is never stranded on a month the arrows
		/// will not reach.
		/// </summary>
		private void RebuildRange()
		{
			_months = CalendarMonths.From(_playDays, _today, DebugMonthsBack);
			// A default date means no month has been chosen yet, so the view opens on the current
			// month. Otherwise the month kept from before is clamped into the new range.
			_visibleMonth = _months.Clamp(_visibleMonth == default ? _months.Current : _visibleMonth);
		}

		/// <summary>How far back the range reaches while debug mode is on. Whatever the history says - a fresh account's range is a single month,
		/// both arrows are dead, and there is no other way to reach a past month to build a test case in it. Zero is what every user gets.</summary>
		private int DebugMonthsBack => DebugHelper.DebugElementsVisible ? _debugMonthsBack : 0;

		private void OnEnable()
		{
			// <see cref="Set"/> can run while this view is disabled, so the range it had when switched off can be stale by the time it is switched
			// back on. Rebuild it here - guarded, because before the first <see cref="Set"/> there is nothing to rebuild from.
			DebugHelper debugHelper = DebugHelperOrNull;
			if (debugHelper != null)
			{
				debugHelper.OnDebugVisibleChanged += OnDebugModeChanged;
			}
			// Before the first Set, _months is null and there is nothing to rebuild from.
			if (_months != null)
			{
				RebuildRange();
			}

			// Re-enabling the panel always sends it back to the current month in the month range.
			// If _months is null, this returns without doing anything.
			ResetToCurrentMonth();
		}

		private void OnDisable()
		{
			DebugHelper debugHelper = DebugHelperOrNull;
			if (debugHelper != null)
			{
				debugHelper.OnDebugVisibleChanged -= OnDebugModeChanged;
			}
		}

		/// <summary>
		/// When debug mode changes while the panel is shown, the range is rebuilt and redrawn in place, keeping the month and range the player is
		/// browsing (clamped into the new range) rather than snapping back to the current month.
		/// </summary>
		private void OnDebugModeChanged(bool a_visible)
		{
			if (_months == null)
			{
				return;
			}
			RebuildRange();
			Draw();
		}

		/// <summary>
		/// This searches the scene on every enable and disable. It can find nothing, and callers
		/// handle null.
		/// </summary>
		private static DebugHelper DebugHelperOrNull => UnityEngine.Object.FindAnyObjectByType<DebugHelper>();

		/// <summary>
		/// Back to the month the calendar opens on: the current month, in the month's range.
		/// </summary>
		public void ResetToCurrentMonth()
		{
			if (_months == null)
			{
				return;
			}

			_visibleMonth = _months.Current;
			SetRange(CalendarRange.Month);
			Draw();
		}

		private void SetRange(CalendarRange range)
		{
			// The flag has to be set before either toggle changes, because each assignment can
			// raise OnRangeChanged. It is cleared straight after, so the caller's single Draw does
			// the work.
			_settingRange = true;
			// The year toggle is set before the month toggle. Reading Range between the two still
			// gives the target range, because Range reads only the year toggle.
			_yearToggle.isOn = range == CalendarRange.Year;
			_monthToggle.isOn = range == CalendarRange.Month;
			_settingRange = false;
		}

		private void GoBack()
		{
			if (_months == null)
			{
				return;
			}
			Show(Range == CalendarRange.Year ? _months.BackYear(_visibleMonth) : _months.Back(_visibleMonth), -1);
		}

		private void GoForward()
		{
			if (_months == null)
			{
				return;
			}
			Show(Range == CalendarRange.Year ? _months.ForwardYear(_visibleMonth) : _months.Forward(_visibleMonth), 1);
		}

		private void Show(DateTime month, int direction)
		{
			// Going back or forward at the edge of the range returns the same month, which ends up
			// here as a no-op with no animation.
			if (month == _visibleMonth)
			{
				return;
			}

			_visibleMonth = month;
			// The bar is redrawn at once; only the grid waits for the transition.
			DrawBar();

			// The range is captured now, so a transition that ends after a range switch still
			// draws what it started with.
			CalendarRange range = Range;
			CalendarDrawingTransition transition = CurrentTransition;
			// An inactive object cannot run an animation, so the drawing changes immediately
			// instead.
			if (transition == null || !isActiveAndEnabled)
			{
				DrawDrawing(range);
				return;
			}

			// A direction of -1 means back and 1 means forward.
			transition.Play(direction, () => DrawDrawing(range));
		}

		/// <summary>
		/// Opens the month that contains <paramref name="day"/>, in the month's range, or does nothing and says so when the month is not one this
		/// panel can draw. The day number of the caller's choice is dropped: this is a month view, and any day inside a month frames the same one.
		/// </summary>
		public bool ShowMonthOf(DateTime day)
		{
			// Any date in the month is reduced to that month before it is tested against the
			// range.
			DateTime month = CalendarMonths.MonthOf(day);
			if (_months == null || !_months.Contains(month))
			{
				return false;
			}

			OpenMonth(month);
			return true;
		}

		private void OpenMonth(DateTime month)
		{
			if (_months == null || !_months.Contains(month))
			{
				return;
			}

			// The month is normalised again here because Chosen events from the squares arrive
			// through this path too.
			_visibleMonth = CalendarMonths.MonthOf(month);
			SetRange(CalendarRange.Month);
			Draw();
		}

		private void OnRangeChanged(bool a_isOn)
		{
			// The toggle group guarantees one of the pair is on after the change, so only the newly-on one is worth drawing from - drawing on the way
			// off as well would draw twice for every switch.
			if (!a_isOn || _settingRange)
			{
				return;
			}

			Draw();
		}

		/// <summary>
		/// Everything from whatever is shown now - jumping rather than walking.
		/// </summary>
		private void Draw()
		{
			if (_months == null)
			{
				return;
			}

			bool year = Range == CalendarRange.Year;
			_monthDrawing.SetActive(!year);
			_yearDrawing.SetActive(year);

			// A drawing is parked off to one side while it is animating, so the transition kept in step is snapped back first.
			CurrentTransition?.ShowInstantly();

			DrawBar();
			DrawDrawing(Range);
		}

		private void DrawBar()
		{
			if (_months == null)
			{
				return;
			}

			// Two buttons and two neighbour labels that each say which span they would move to - "September", not "the previous month" - because the
			// arrow itself only says back or forward. Dead at the edges of the range.
			bool year = Range == CalendarRange.Year;
			bool back = year ? _months.CanGoBackYear(_visibleMonth) : _months.CanGoBack(_visibleMonth);
			bool forward = year ? _months.CanGoForwardYear(_visibleMonth) : _months.CanGoForward(_visibleMonth);

			_previousButton.interactable = back;
			_nextButton.interactable = forward;

			// The neighbour labels are written even when their button is dead, so the text does
			// not disappear at the edges of the range.
			_previousLabel.text = year ? YearName(-1) : MonthName(_visibleMonth.AddMonths(-1));
			_nextLabel.text = year ? YearName(+1) : MonthName(_visibleMonth.AddMonths(+1));
			_visibleLabel.text = year ? YearName(0) : VisibleMonthName();
		}

		private void DrawDrawing(CalendarRange range)
		{
			if (range == CalendarRange.Year)
			{
				DrawYear();
				return;
			}
			DrawMonth();
		}

		private void DrawMonth()
		{
			MonthActivity activity = MonthActivity.For(_visibleMonth, _playDays, _today);

			// Each square takes the grid's date at its own position; whichever of the two runs out first ends the fill.
			for (int i = 0; i < _days.Count && i < activity.Grid.Count; i++)
			{
				CalendarMonthDayView day = _days[i];
				if (day != null)
				{
					day.Set(activity.Grid[i], _culture);
				}
			}
			DrawWeekdayLabels();
			DrawStats(activity.Figures, CalendarRange.Month);
		}

		/// <summary>One label per column, Monday first - the same order the grid fills in, which the references rely on.</summary>
		private void DrawWeekdayLabels()
		{
			for (int i = 0; i < _weekdayLabels.Count && i < DaysInWeek; i++)
			{
				TMP_Text label = _weekdayLabels[i];
				if (label != null)
				{
					// Column 0 is Monday: (0 + 1) % 7 = 1, which is DayOfWeek.Monday, and column 6
					// gives 7 % 7 = 0, which is Sunday.
					label.text = ActivityStageView.ShortDayName((DayOfWeek)(((i + 1) % DaysInWeek)), _culture);
				}
			}
		}

		private void DrawYear()
		{
			YearActivity activity = YearActivity.For(_visibleMonth, _playDays, _today);

			// The culture's abbreviated month names, title-cased by NameFrom.
			string[] names = _culture.DateTimeFormat.AbbreviatedMonthNames;

			for (int i = 0; i < _yearMonths.Count && i < activity.Months.Count; i++)
			{
				CalendarYearMonthView square = _yearMonths[i];
				if (square == null)
				{
					continue;
				}

				YearMonth month = activity.Months[i];
				// Whether a month can be opened comes from the range. A month with no play can
				// still be opened if it lies inside the range.
				square.Set(month, NameFrom(names, month.Month), _months.Contains(month.Month), _culture);
			}
			DrawStats(activity.Figures, CalendarRange.Year);
		}

		private void DrawStats(CalendarFigures figures, CalendarRange range)
		{
			// The figures are recorded before the stat views are set, so VisibleFigures always
			// matches what is on screen.
			VisibleFigures = figures;
			foreach (var stat in _stats)
			{
				if (stat != null)
				{
					stat.Set(figures, range, _culture);
				}
			}
		}

		/// <summary>The transition kept in step with the drawing the current range is showing - one or the other, never both, because the
		/// two drawings are stacked and a transition plays the one it is handed.</summary>
		private CalendarDrawingTransition CurrentTransition
		{
			get { return Range == CalendarRange.Year ? _yearTransition : _monthTransition; }
		}

		/// <summary>"September" in the current year and "June 2025" otherwise - the year says what the name does not, and only when it has
		/// to.</summary>
		private string VisibleMonthName()
		{
			string name = MonthName(_visibleMonth);
			// The year is added whenever the visible month's year differs from the current month's
			// year.
			return _months != null && _visibleMonth.Year == _months.Current.Year
				? name
				: PanelStoryText.Format(MonthWithYearTerm, name, _visibleMonth.Year);
		}

		private string YearName(int a_offset)
		{
			return (_visibleMonth.Year + a_offset).ToString(_culture);
		}

		private string MonthName(DateTime a_month)
		{
			return NameFrom(_culture.DateTimeFormat.MonthNames, a_month);
		}

		/// <summary>
		/// A title-cased name from a culture's month names - necessary because .NET's standalone forms are lowercase in several of these languages.
		/// Empty for a culture with no names, and guarded for a <c>Month</c> that is out of range, because a label is not worth an exception.
		/// </summary>
		private string NameFrom(string[] names, DateTime a_month)
		{
			// Months are 1-based and the name arrays are 0-based, so January is index 0.
			int index = a_month.Month - 1;
			return names == null || index < 0 || index >= names.Length
				? string.Empty
				: _culture.TextInfo.ToTitleCase(names[index]);
		}

		/// <summary>The language's culture, captured in <see cref="Set"/> - used for numerals and for month and day names.</summary>
		private System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.InvariantCulture;
	}
}
