using System;
using System.Collections.Generic;
using System.Globalization;
using General;
using General.Badges;
using General.Extensions;
using General.PlayHistory;
using General.UI;
using GlobalBehaviours.Debugging;
using I2.Loc;
using Jaltador.Serializable;
using Metrics;
using TMPro;
using UI.PerformanceScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The Stats page's own control. It decides between a measurement and a range, and the graph
    /// beneath reads the answer.
    ///
    /// Measurement is a toggle group - Minutes plus one toggle per movement slot. The slots are
    /// filled in order from the movements handed to <see cref="Set"/>; a slot with no movement is
    /// hidden. Range is month, year or all time. Back and forward walk the span, clamped by
    /// <see cref="CalendarMonths"/>; year and all time change the step or put the navigation away.
    /// </summary>
    public class BadgeStatsView : ValvotixMonoBehaviour
    {
        // Localization terms for the graph heading.
        private const string StatsTermRoot = "HomeScreen/BadgeStage/Stats/";
        private const string GraphMinutesTerm = StatsTermRoot + "GraphMinutes";
        private const string GraphTitleMonthTerm = StatsTermRoot + "GraphTitleMonth";
        private const string GraphTitleYearTerm = StatsTermRoot + "GraphTitleYear";
        private const string GraphTitleAllTimeTerm = StatsTermRoot + "GraphTitleAllTime";
        private const string AllTimeTerm = StatsTermRoot + "AllTime";

        // Measurement is a toggle group - Minutes and the movement slots. When no movement is on,
        // the page measures minutes.
        [Header("Measurement"), Tooltip("Minutes - what a badge is actually earned with, and what the page opens on."), SerializeField]
        private Toggle _timeToggle;

        [Header("Graph"), Tooltip("What the two controls are choosing between. Redrawn whenever either changes."), SerializeField]
        private StatsBarGraphView _graph;

        [Tooltip("The heading over the graph - \"Minutes per day · October\". Written here rather than by the graph, because the span on the end is this page's navigation."), SerializeField]
        private TMP_Text _graphTitle;

        [Header("Range"), SerializeField]
        private Toggle _monthToggle;

        [SerializeField] private Toggle _yearToggle;

        [SerializeField] private Toggle _allTimeToggle;

        // Navigation is this page's own - walking the span the range strip chooses. The label sits
        // between the two arrows.
        [Header("Navigation"), Tooltip("The three controls together. Put away for all time, which has no span either side of it to walk to."), SerializeField]
        private GameObject _navigation;

        [Tooltip("Back one span. Dead at the start of the range - there is nothing before the first month the user ever played in that could have anything on it."), SerializeField]
        private Button _previousButton;

        [Tooltip("Named for the span it would move to rather than for the direction it moves in."), SerializeField]
        private TMP_Text _previousLabel;

        [Tooltip("The span being looked at. A label rather than a button - it states where the user is and offers nothing."), SerializeField]
        private TMP_Text _visibleLabel;

        [Tooltip("Forward one span. Dead on the month or year being lived in, because the panel never speaks about a span that has not happened."), SerializeField]
        private Button _nextButton;

        [SerializeField] private TMP_Text _nextLabel;

        // One slot per movement - which of them is shown, and the name each shows, come from the
        // movements in `Set`. A shorter list hides the tail.
        [Tooltip("One slot per movement the category could define, in display-priority order. Named and shown from the category rather than authored."), SerializeField]
        private List<MovementSlot> _movementSlots = new List<MovementSlot>();

        /// <summary>
        /// Never null: Set replaces a null list with an empty one, so the slot lookups can index
        /// and count it without a check.
        /// </summary>
        private IReadOnlyList<PerformanceMetricData> _movements = Array.Empty<PerformanceMetricData>();
        private IReadOnlyList<HomeResult> _results;
        private BadgeCategory _category;
        private CalendarMonths _months;
        private DateTime _shown;
        private DateTime _today;
        /// <summary>
        /// True while this class sets toggles itself, so OnToggled neither redraws nor raises
        /// SelectionChanged mid-fill.
        /// </summary>
        private bool _applying;
        /// <summary>
        /// Year, so ShowMovementOverTheYear's range is the one applied when a held movement is
        /// finally placed.
        /// </summary>
        private BadgeStatRange _pendingRange = BadgeStatRange.Year;
        private CultureInfo _culture = CultureInfo.InvariantCulture;

        // A movement asked for before `Set` has filled a slot for it is held here and applied
        // once it can be.
        private MetricID _pendingMovement = MetricID.None;

        // How far back the page will go while debug mode is on, whatever the history says. Zero is
        // the shipped behaviour and is what every user gets.
        [Header("Debug"), Tooltip("How far back the page will go while debug mode is on, whatever the history says. The same floor the calendar opens up, and for the same reason - a fresh account is otherwise a single month with both arrows dead. Zero is the shipped behaviour, and is what every user gets."), SerializeField]
        private int _debugMonthsBack = 24;

        /// <summary>
        /// The measurement and range currently selected.
        /// </summary>
        public BadgeStatsSelection Selection
        {
            get
            {
                // Read once, so the range is the same whichever branch below returns.
                BadgeStatRange range = Range;

                // A movement, if one is on, is the measurement whatever the range.
                for (int slot = 0; slot < _movementSlots.Count; slot++)
                {
                    // A null slot or a slot without a toggle is skipped rather than failing.
                    Toggle toggle = _movementSlots[slot]?.Toggle;

                    // The first switched-on slot wins; the toggle group should leave at most one
                    // on.
                    if (toggle != null && toggle.isOn)
                        return BadgeStatsSelection.OfMovement(MovementAt(slot), range);
                }

                // With no movement switched on, minutes are measured, including when every slot is
                // hidden.
                return BadgeStatsSelection.Of(BadgeStatMeasure.Time, range);
            }
        }

        private BadgeStatRange Range
        {
            get
            {
                // Year is checked before all time, and month is what is left when neither is on.
                if (_yearToggle.isOn) return BadgeStatRange.Year;
                if (_allTimeToggle.isOn) return BadgeStatRange.AllTime;

                return BadgeStatRange.Month;
            }
        }

        /// <summary>Raised when the user turns a toggle on.</summary>
        public event Action<BadgeStatsSelection> SelectionChanged;

        protected override void Awake()
        {
            base.Awake();

            // Registered once in Awake; Set and OnEnable run many times and must not add listeners
            // again.
            Listen(_timeToggle);
            Listen(_monthToggle);
            Listen(_yearToggle);
            Listen(_allTimeToggle);

            foreach (MovementSlot slot in _movementSlots)
                Listen(slot?.Toggle);

            _previousButton.onClick.AddListener(GoBack);
            _nextButton.onClick.AddListener(GoForward);
        }

        /// <summary>
        /// Names and shows the movement slots from <paramref name="movements"/>, rebuilds the range from
        /// <paramref name="results"/>, and draws.
        /// </summary>
        public void Set(IReadOnlyList<PerformanceMetricData> movements, IReadOnlyList<HomeResult> results, BadgeCategory category, DateTime today, CultureInfo culture)
        {
            _movements = movements ?? Array.Empty<PerformanceMetricData>();
            _results = results;
            _category = category;
            // Only the date part is kept, so the span comparisons never see a time of day.
            _today = today.Date;
            _culture = culture ?? CultureInfo.InvariantCulture;

            // The range is rebuilt before the slots are filled, so the Redraw at the end sees
            // clamped navigation.
            RebuildRange();

            // Switching to Minutes below would otherwise fire OnToggled and redraw against
            // half-filled slots.
            _applying = true;

            // The slots are filled in order - no re-sorting here.
            for (int i = 0; i < _movementSlots.Count; i++)
            {
                MovementSlot slot = _movementSlots[i];
                if (slot?.Toggle == null) continue;

                PerformanceMetricData movement = i < _movements.Count ? _movements[i] : null;

                if (movement == null)
                {
                    // A hidden slot must not stay selected, so the selection falls back to Minutes
                    // before the slot is hidden.
                    if (slot.Toggle.isOn)
                        _timeToggle.isOn = true;

                    slot.Toggle.Hide();
                    continue;
                }

                slot.Toggle.Show();

                if (slot.Label != null)
                    slot.Label.SetTerm(movement.DisplayNameKey);
            }

            // Cleared before ApplyPendingSelection, which sets and clears the flag itself.
            _applying = false;

            // Honoured after the fill, which is the first chance there was.
            ApplyPendingSelection();
            // Returns straight away while the page is inactive; OnEnable draws it later.
            Redraw();
        }

        // The walk runs from the first session to today, extended back by the debug floor.
        private void RebuildRange()
        {
            // Null from EarliestSession, when nothing was played, is passed on to CalendarMonths.
            _months = CalendarMonths.FromFirstPlayed(EarliestSession(), _today, DebugMonthsBack);
            // `default` marks a page that has never shown a span, which then opens on the current
            // month. Otherwise the old span is kept but pulled into the new range.
            _shown = _months.Clamp(_shown == default ? _months.Current : _shown);
        }

        // The earliest local date among the results, or null when there are none.
        private DateTime? EarliestSession()
        {
            // Null results and null entries both count as no sessions.
            if (_results == null) return null;

            DateTime? earliest = null;

            foreach (HomeResult result in _results)
            {
                if (result == null) continue;

                DateTime played = result.LocalResultDate;
                if (!earliest.HasValue || played < earliest.Value) earliest = played;
            }

            return earliest;
        }

        /// <summary>
        /// The debug floor applies only while debug elements are visible; otherwise it is zero.
        /// </summary>
        private int DebugMonthsBack => DebugHelper.DebugElementsVisible ? _debugMonthsBack : 0;

        private void OnEnable()
        {
            // Reopening the page shows the current month again. The range is rebuilt too, so the
            // arrows match.
            if (_months != null)
            {
                RebuildRange();
                // Overrides the clamped span from RebuildRange, so every reopen starts on the
                // current month.
                _shown = _months.Current;
            }

            // A request made while the page was down is honoured here, now that isActiveAndEnabled
            // holds.
            ApplyPendingSelection();
            Redraw();
        }

        private void GoBack()
        {
            // Null until the first Set, so the arrows do nothing before there is a range.
            if (_months == null) return;

            // Year range moves a year at a time - the same unit the range it is echoing is counted
            // in - so the label never has to grow a month alongside a year.
            Show(Selection.Range == BadgeStatRange.Year
                ? _months.BackYear(_shown)
                : _months.Back(_shown));
        }

        private void GoForward()
        {
            if (_months == null) return;

            Show(Selection.Range == BadgeStatRange.Year
                ? _months.ForwardYear(_shown)
                : _months.Forward(_shown));
        }

        /// <summary>
        /// Named for the first day of a month; in year range it is whichever month the year step
        /// landed on.
        /// </summary>
        private void Show(DateTime month)
        {
            // A clamped step at the edge of the range gives back the same month, so nothing is
            // redrawn.
            if (month == _shown) return;

            _shown = month;
            Redraw();
        }

        /// <summary>
        /// Only month and year move; all time has nothing to page, so the controls are put away.
        /// </summary>
        private void DrawNavigation()
        {
            BadgeStatRange range = Selection.Range;
            bool visible = range != BadgeStatRange.AllTime;

            // Set before the null check, so all time hides the strip even before the first Set.
            _navigation.SetActive(visible);

            if (!visible || _months == null)
                return;

            bool byYear = range == BadgeStatRange.Year;

            _previousButton.interactable = byYear
                ? _months.CanGoBackYear(_shown)
                : _months.CanGoBack(_shown);

            _nextButton.interactable = byYear
                ? _months.CanGoForwardYear(_shown)
                : _months.CanGoForward(_shown);

            // A year label comes from _shown's year plus the offset, with no range check. The
            // disabled arrow still shows the span past the edge.
            _previousLabel.text = byYear ? YearName(-1) : MonthName(_shown.AddMonths(-1));
            _nextLabel.text = byYear ? YearName(1) : MonthName(_shown.AddMonths(1));
            _visibleLabel.text = byYear ? YearName(0) : VisibleMonthName();
        }

        /// <summary>
        /// The measurement shown, in plain words.
        /// </summary>
        public string MeasureShown
        {
            get
            {
                BadgeStatsSelection selection = Selection;

                if (selection.Measure != BadgeStatMeasure.Movement)
                    return "exercise time";

                PerformanceMetricData descriptor = MovementFor(selection);

                return descriptor != null ? descriptor.DisplayName : selection.Movement.ToString();
            }
        }

        /// <summary>The span being looked at: the year, <c>all time</c>, or otherwise <see cref="VisibleMonthName"/>.</summary>
        public string SpanShown
        {
            get
            {
                BadgeStatRange range = Selection.Range;

                if (range == BadgeStatRange.Year) return YearName(0);
                if (range == BadgeStatRange.AllTime) return "all time";

                return VisibleMonthName();
            }
        }

        /// <summary>The shown month's name, with its year unless it falls in the current year.</summary>
        private string VisibleMonthName()
        {
            string month = MonthName(_shown);

            return _months == null || _shown.Year != _months.Current.Year
                ? PanelStoryText.Format("HomeScreen/ActivityStage/Calendar/MonthWithYear", month, _shown.Year)
                : month;
        }

        private string YearName(int offset) =>
            (_shown.Year + offset).ToString(_culture);

        private string MonthName(DateTime month)
        {
            string[] names = _culture.DateTimeFormat.MonthNames;

            // Guards a culture whose month table is shorter than the month index. An empty name
            // gives an empty label.
            string name = names != null && names.Length >= month.Month ? names[month.Month - 1] : "";

            return _culture.TextInfo.ToTitleCase(name);
        }

        private void Redraw()
        {
            // Every caller relies on this guard, so nothing is drawn while the page is off.
            if (!isActiveAndEnabled) return;

            BadgeStatsSelection selection = Selection;

            DrawNavigation();
            DrawGraphTitle(selection);

            // Null is passed as the movement for minutes, and also when the selected metric has no
            // matching descriptor.
            _graph.Draw(selection, _shown, _today, _category, _results, MovementFor(selection), _culture);
        }

        private void DrawGraphTitle(BadgeStatsSelection selection)
        {
            // The movement's own unit, or minutes when no movement is selected.
            PerformanceMetricData movement = MovementFor(selection);
            // A null or empty unit name gives an empty measured word; the capital step below skips
            // it.
            string measured = movement == null
                ? StringExtensions.GetLocalizedText(GraphMinutesTerm)
                : movement.UnitDisplayName;

            // The heading opens with a capital.
            if (!string.IsNullOrEmpty(measured))
                measured = char.ToUpper(measured[0], _culture) + measured.Substring(1);

            string termKey;
            string span;

            switch (selection.Range)
            {
                case BadgeStatRange.Year:
                    termKey = GraphTitleYearTerm;
                    span = YearName(0);
                    break;

                case BadgeStatRange.AllTime:
                    termKey = GraphTitleAllTimeTerm;
                    span = StringExtensions.GetLocalizedText(AllTimeTerm);
                    break;

                default:
                    termKey = GraphTitleMonthTerm;
                    span = VisibleMonthName();
                    break;
            }

            // The term receives the measurement first and the span second, for example "Minutes
            // per day · October".
            _graphTitle.text = PanelStoryText.Format(termKey, measured, span);
        }

        private PerformanceMetricData MovementFor(BadgeStatsSelection selection)
        {
            if (selection.Measure != BadgeStatMeasure.Movement)
                return null;

            foreach (PerformanceMetricData movement in _movements)
            {
                if (movement != null && movement.MetricID == selection.Movement) return movement;
            }

            return null;
        }

        private void Listen(Toggle toggle)
        {
            if (toggle == null) return;
            toggle.onValueChanged.AddListener(OnToggled);
        }

        private void OnToggled(bool isOn)
        {
            // Only the toggle turning on counts, so a group switch raises one event, not two.
            // Changes made by this class are ignored.
            if (!isOn || _applying) return;

            Redraw();
            SelectionChanged?.Invoke(Selection);
        }

        /// <summary>
        /// Selects <paramref name="movement"/> over the year.
        /// </summary>
        public bool ShowMovementOverTheYear(MetricID movement) => ShowMovement(movement, BadgeStatRange.Year);

        /// <summary>
        /// Selects <paramref name="movement"/> over <paramref name="range"/>. A movement with no slot yet
        /// is held until <see cref="Set"/> fills one. Returns false when no movement is given.
        /// </summary>
        public bool ShowMovement(MetricID movement, BadgeStatRange range)
        {
            // None is the empty value of the pending field, so it cannot be queued.
            if (movement == MetricID.None) return false;

            // Always queued first, so one path handles both now and later.
            _pendingMovement = movement;
            _pendingRange = range;

            ApplyPendingSelection();
            Redraw();

            return true;
        }

        private void ApplyPendingSelection()
        {
            if (_pendingMovement == MetricID.None) return;

            int slot = SlotOf(_pendingMovement);

            // No slot for this movement: dropped once the page is live and has movements, otherwise
            // kept for a later fill.
            if (slot < 0)
            {
                // It is dropped only when the page is live with movements loaded and still has no
                // slot, since a later Set could not change that.
                if (isActiveAndEnabled && _movements.Count > 0)
                    _pendingMovement = MetricID.None;

                return;
            }

            // Setting the toggles here must not raise SelectionChanged; Redraw is called by the
            // caller instead.
            _applying = true;

            // The toggles' own state is the record of what is selected.
            _movementSlots[slot].Toggle.isOn = true;

            // Month is the fallback for any range that is not year or all time.
            Toggle range = RangeToggle(_pendingRange);

            if (range != null)
                range.isOn = true;

            _applying = false;

            // Consumed only once what was asked for has been shown - a request arriving while the
            // page is down survives until OnEnable honours it.
            if (isActiveAndEnabled)
                _pendingMovement = MetricID.None;
        }

        private Toggle RangeToggle(BadgeStatRange range)
        {
            switch (range)
            {
                case BadgeStatRange.Year: return _yearToggle;
                case BadgeStatRange.AllTime: return _allTimeToggle;
                default: return _monthToggle;
            }
        }

        private int SlotOf(MetricID movement)
        {
            for (int i = 0; i < _movementSlots.Count; i++)
            {
                // Slots with no toggle never match, which keeps the index safe for
                // _movementSlots[slot].Toggle in ApplyPendingSelection.
                if (_movementSlots[i]?.Toggle != null && MovementAt(i) == movement) return i;
            }

            return -1;
        }

        /// <summary>
        /// Slot i shows movement i. A slot past the list, or one with a null entry, gives None.
        /// </summary>
        private MetricID MovementAt(int slot) =>
            slot < _movements.Count && _movements[slot] != null
                ? _movements[slot].MetricID
                : MetricID.None;

        [Serializable]
        private class MovementSlot
        {
            [Tooltip("The toggle. Hidden when the category defines no movement for this slot.")]
            public Toggle Toggle;

            [Tooltip("What names it. Filled from the toggle's own children.")]
            public Localize Label;
        }
    }
}
