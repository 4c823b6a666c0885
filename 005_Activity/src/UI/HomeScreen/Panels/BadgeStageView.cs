using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using General;
using TimeProvider = General.TimeProvider;
using General.Badges;
using General.Localization;
using General.PlayHistory;
using General.UI;
using I2.Loc;
using Jaltador.Serializable;
using Metrics;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One of four instances of a single prefab, told apart only by PanelId: the category, title
    /// term and debug category all come from it.
    /// </summary>
    public class BadgeStageView : HomeScreenPanelStageView
    {
        private const string TileNameRoot = "HomeScreen/TileName/";

        // How long each part of the arrival walk takes.
        private const float PartSeconds = 0.7f;

        [Header("Badge panel")]
        [Tooltip("The panel's title. Its term is set from the panel id rather than authored here, so the four instances differ by their panel and nothing else.")]
        [SerializeField] private Localize _stageTitle;
        [Tooltip("Opens the statistics page. Shown only while the panel itself is on screen - from inside the page there is nowhere for it to go.")]
        [SerializeField] private Button _statsButton;
        [Tooltip("The month's five badges, with the one being climbed to opened out.")]
        [SerializeField] private BadgeLadderView _ladder;
        [Tooltip("What this category has earned this month, above the ladder.")]
        [SerializeField] private BadgeTotalMinutesView _total;

        [Header("Movements")]
        [Tooltip("Which movements belong to which category, and what each is called. The same list the performance screens read, so a movement is defined once.")]
        [SerializeField] private PerformanceScreen.PerformanceMetricDataList _metricData;
        [Tooltip("The row of toggles saying which span the movement figures are read over.")]
        [SerializeField] private MovementSpanToggles _movementSpan;
        [Tooltip("The debug row above the ladder. Told which category it is standing on, the same way the cards tell their own buttons which movement they are under.")]
        [SerializeField] private BadgeDebugControls _debug;
        [Tooltip("The cards under the ladder, filled from the children. A category with fewer movements than there are cards hides the ones left over.")]
        [SerializeField] private List<MovementStatsView> _movements = new List<MovementStatsView>();
        [Tooltip("Which picture stands beside each movement. One list for every category, since the four panels are instances of this prefab and a movement looks the same whichever of them draws it.")]
        [SerializeField] private MovementIcons _movementIcons = new MovementIcons();

        [Header("Statistics page")]
        [Tooltip("The page behind the Stats button. Handed the same ordered movements the cards are drawn from, so its third toggle and the third card are the same movement.")]
        [SerializeField] private BadgeStatsView _stats;

        private Coroutine _arrival;

        // What this stage is drawing, kept beyond the frame that drew it so the page can be spoken about
        // while it is open over this panel.
        private BadgeLadder _drawnLadder;
        private MovementStatKind _span;

        // Whether the toggle row has been told which span to show. False until the first population, so
        // that population picks the shortest span with something in it.
        private bool _spanChosen;

        // What the cards drawn by the last refresh say, for describing the panel.
        private readonly List<string> _movementsShown = new List<string>();

        public BadgeCategory Category => BadgeTileView.CategoryFor(PanelId);

        /// <summary>
        /// Today's date, by the program's own clock.
        /// </summary>
        private static DateTime Today => TimeProvider.LocalNow.Date;

        /// <summary>
        /// The culture of the language the player has chosen, read each time it is asked for rather than
        /// held from the first frame, so a language switch is followed.
        /// </summary>
        private static CultureInfo Culture => LanguageSaveData.CultureInfoFromLanguage;

        protected override void Awake()
        {
            base.Awake();
            _statsButton.onClick.AddListener(OpenStats);

            if (_debug != null)
                _debug.SetCategory(Category);

            ApplyTitle();
        }

        protected override void OnShown()
        {
            base.OnShown();
            BadgeManager.Instance.BadgeProgressChanged += Refresh;

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            if (data != null)
                data.OnNewData += Refresh;

            LocalizationManager.OnLocalizeEvent += Refresh;

            if (_movementSpan != null)
                _movementSpan.SpanChanged += ShowSpan;

            foreach (MovementStatsView card in _movements)
                if (card != null)
                    card.Pressed += OpenMovement;

            // A fresh visit starts on the shortest span with something in it.
            _spanChosen = false;
            Refresh();
        }

        protected override void OnHidden()
        {
            Unsubscribe();
            StopArrival();
        }

        private void OnDestroy() => Unsubscribe();

        private void ShowSpan(MovementStatKind span)
        {
            _span = span;
            _spanChosen = true;
            Refresh();
        }

        /// <summary>
        /// Shows the movement figures over the given span, and sets the toggles to match.
        /// </summary>
        public void OpenOnSpan(MovementStatKind span)
        {
            _span = span;
            _spanChosen = true;

            if (_movementSpan != null)
                _movementSpan.Show(span);

            Refresh();
        }

        /// <summary>
        /// Opens the statistics page on the movement of a pressed card, over the range matching the span
        /// the cards are showing.
        /// </summary>
        private void OpenMovement(PerformanceScreen.PerformanceMetricData movement)
        {
            if (movement == null || _stats == null)
                return;

            _stats.ShowMovement(movement.MetricID, MovementStats.RangeFor(_span));
            TryFocusSubPage(HomeSubPageId.BadgeStats);
        }

        private void Unsubscribe()
        {
            BadgeManager.Instance.BadgeProgressChanged -= Refresh;

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            if (data != null)
                data.OnNewData -= Refresh;

            LocalizationManager.OnLocalizeEvent -= Refresh;

            if (_movementSpan != null)
                _movementSpan.SpanChanged -= ShowSpan;

            foreach (MovementStatsView card in _movements)
                if (card != null)
                    card.Pressed -= OpenMovement;
        }

        /// <summary>
        /// Subscribed to badge, play-history and localization events while shown, so any of them
        /// redraws the ladder, total and cards.
        /// </summary>
        private void Refresh()
        {
            // A fresh draw settles on the last rung; a walk still in flight would otherwise carry on
            // animating over it.
            StopArrival();

            BadgeCategory category = Category;
            if (category == BadgeCategory.None)
            {
                Debug.LogError($"The {PanelId} panel has no badge category, so its stage has " +
                               "nothing to draw.", this);
                return;
            }

            var ladder = BadgeLadder.For(
                BadgeManager.Instance.GetSnapshotOfBadge(category));

            // Kept so Describe speaks about what is on screen rather than rereading the badge
            // manager.
            _drawnLadder = ladder;
            Draw(ladder, category);
            ShowMovements(category);
        }

        private void Draw(BadgeLadder ladder, BadgeCategory category)
        {
            _ladder.Set(ladder, category);
            _total.Set(ladder.TotalMinutes);
        }

        public override void PlayArrival()
        {
            if (!IsShown)
                return;

            BadgeCategory category = Category;
            if (category == BadgeCategory.None)
                return;

            BadgeTileStoryTeller teller = HomeStoryMemory.Badge(PanelId);
            if (!teller.HasPrevious || !teller.Previous.Progress.HasValue)
                return;

            BadgeTileStory was = teller.Previous;

            // Where the ladder stands now, read fresh from the badge manager.
            var now = BadgeLadder.For(
                BadgeManager.Instance.GetSnapshotOfBadge(category));

            // The planned walk starts from the rung remembered at the last visit; the difference
            // in earned badges tells the planner how many rungs were crossed since.
            var walk = PanelStoryWalk.Plan(was.Progress, now.Progress, now.Earned - was.Badge);
            if (walk.Count == 0)
                return;

            StopArrival();
            _arrival = StartCoroutine(WalkLadder(was.Badge, category, walk));
        }

        private IEnumerator WalkLadder(BadgeType from, BadgeCategory category,
            IReadOnlyList<WalkSegment> walk)
        {
            // Each crossing segment raises the rung by one, so the stretch read for the next
            // segment belongs to the rung above.
            BadgeType rung = from;

            foreach (WalkSegment segment in walk)
            {
                // A segment's From and To are proportions of the rung, so they are scaled by that
                // rung's minutes to draw. With a 60-minute rung, 0.25 to 0.75 animates from 15 to
                // 45 minutes.
                float stretch = (float)BadgeVariables.TimeRequiredToUpgradeBadge(rung).TotalMinutes;
                float elapsed = 0;

                while (elapsed < PartSeconds)
                {
                    // Unscaled time, so the walk keeps its pace even if the game's time scale is
                    // changed or paused.
                    elapsed += Time.unscaledDeltaTime;

                    // The clamp stops the last frame overshooting: an elapsed of 0.75 against 0.7
                    // still eases to exactly 1, landing on segment.To.
                    float eased = Mathf.SmoothStep(0, 1, Mathf.Clamp01(elapsed / PartSeconds));
                    float proportion = Mathf.Lerp(segment.From, segment.To, eased);

                    Draw(LadderAt(rung, proportion * stretch, category), category);
                    yield return null;
                }

                // A segment that crosses a rung plays its completion and climbs to the next one.
                if (segment.Crosses)
                {
                    _ladder.PlayComplete();
                    rung++;
                }
            }

            // Cleared before Refresh, whose StopArrival would otherwise stop this coroutine while
            // it is still running.
            _arrival = null;

            // Settle on the ladder as it really stands.
            Refresh();
        }

        /// <summary>
        /// Builds a ladder at an in-between point for the walk: the total is every minute of the
        /// rungs below plus the minutes into this one.
        /// </summary>
        private static BadgeLadder LadderAt(BadgeType rung, float minutes, BadgeCategory category)
        {
            return BadgeLadder.For(new BadgeInfoContainer(category)
            {
                BadgeType = rung,
                TimeAccumulatedThisLevel = TimeSpan.FromMinutes(minutes),
                TotalTime = TimeSpan.FromMinutes(
                    BadgeLadder.TotalMinutesFor(rung) + minutes)
            });
        }

        private void StopArrival()
        {
            if (_arrival == null)
                return;

            StopCoroutine(_arrival);
            _arrival = null;
        }

        /// <summary>
        /// Each movement's ranking and figures, read off one set of totals.
        ///
        /// The category's movements are ordered by their display priority, highest first. What comes off
        /// the records is the figure on each card's own readout, which the toggles above choose the span of.
        /// </summary>
        private void ShowMovements(BadgeCategory category)
        {
            List<PerformanceScreen.PerformanceMetricData> ranked = _metricData
                .GetDisplayedMetricsForCategory(category)
                .OrderByDescending(movement => movement.DisplayPriority)
                .ToList();

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            // Null when there is no play-history manager; MovementTotals, the stats page and the
            // buckets are handed that null as it is.
            List<HomeResult> results = data == null
                ? null
                : new PlayHistoryData(data).GetAllActivityResults();

            // Read in one pass rather than one walk of the records per movement - this runs every time the
            // panel is drawn or an activity is recorded.
            MovementTotals totals = MovementTotals.Current(results, ranked.Select(movement =>
                movement.MetricID));

            CultureInfo culture = Culture;

            // The page draws the same movements as the cards, so it is handed them here.
            if (_stats != null)
                _stats.Set(ranked, results, category, Today, culture);

            // The span the toggles open on. Decided once per visit - left alone, the next refresh would
            // drag the readouts back to a narrower span than the one just chosen.
            if (!_spanChosen)
            {
                _span = MovementStats.ShortestWithSomethingIn(
                    ranked.Select(movement => totals.For(movement.MetricID)));

                _spanChosen = true;

                if (_movementSpan != null)
                    _movementSpan.Show(_span);
            }

            _movementsShown.Clear();

            // Cards beyond the ranked movements get a null movement, which is how left-over cards
            // are hidden.
            for (int i = 0; i < _movements.Count; i++)
            {
                if (_movements[i] == null)
                    continue;

                PerformanceScreen.PerformanceMetricData movement = i < ranked.Count
                    ? ranked[i]
                    : null;

                _movements[i].Set(movement, totals, _span,
                    movement == null ? null : _movementIcons.For(movement.MetricID), culture);
            }

            // Lists every ranked movement, including any beyond the card count, so the description
            // can say more than is drawn.
            foreach (PerformanceScreen.PerformanceMetricData movement in ranked)
                _movementsShown.Add(
                    $"{ForRecord(_span, totals.For(movement.MetricID), movement.Unit, culture)} " +
                    $"{movement.DisplayName} {SpanSaid(_span)}");

            // Only a warning: the extra movements still reach the description and the stats page.
            if (ranked.Count > _movements.Count)
                Debug.LogWarning($"{category} defines {ranked.Count} movements and this stage " +
                                 $"has {_movements.Count} cards, so one is not being drawn.", this);
        }

        private static string SpanSaid(MovementStatKind span)
        {
            switch (span)
            {
                case MovementStatKind.Today: return "today";
                case MovementStatKind.Week: return "this week";
                case MovementStatKind.Month: return "this month";
                case MovementStatKind.Year: return "this year";
                case MovementStatKind.Global: return "all time";
                // Every span the toggles can show has a phrase; any other value throws rather than
                // being spoken as empty.
                default: throw new ArgumentOutOfRangeException(nameof(span), span, null);
            }
        }

        // What the stage is drawing, for the panel itself or for the statistics page over it.
        public override string Describe(HomeSubPageId page)
        {
            BadgeCategory category = Category;
            if (category == BadgeCategory.None)
                return string.Empty;

            // Any page other than the statistics page is described as the panel itself.
            if (page != HomeSubPageId.BadgeStats)
                return BadgeStageDescription.Panel(category, _drawnLadder, _movementsShown);

            return _stats == null
                ? string.Empty
                : BadgeStageDescription.Statistics(category, _stats.MeasureShown, _stats.SpanShown);
        }

        // Adds this category's ladder and every movement's record to the gathering, when badges are
        // among what it wants.
        public override void Contribute(HomeProgressGathering gathering)
        {
            // Added only when the gathering asks for badges; otherwise it is left untouched.
            if (!gathering.Wants(HomeProgressReport.Topic.Badges))
                return;

            BadgeCategory category = Category;
            // Unlike Refresh, the badge manager is checked for null here, since a gathering can be
            // asked for outside a shown panel.
            if (category == BadgeCategory.None || BadgeManager.Instance == null)
                return;

            BadgeLadder ladder = BadgeLadder.For(BadgeManager.Instance.GetSnapshotOfBadge(category));

            var ranked = _metricData
                .GetDisplayedMetricsForCategory(category)
                .OrderByDescending(movement => movement.DisplayPriority)
                .ToList();

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            List<HomeResult> results = data == null
                ? null
                : new PlayHistoryData(data).GetAllActivityResults();

            MovementTotals totals = MovementTotals.Current(results, ranked.Select(movement =>
                movement.MetricID));

            CultureInfo culture = Culture;

            var movements = new List<HomeProgressReport.MovementLine>();
            foreach (PerformanceScreen.PerformanceMetricData movement in ranked)
                movements.Add(RecordLine(movement, totals.For(movement.MetricID), results, culture));

            gathering.Categories.Add(new HomeProgressReport.CategoryLine(category, ladder, movements));
        }

        /// <summary>
        /// The movement whose name best matches what was said, or null when none does.
        /// </summary>
        public PerformanceScreen.PerformanceMetricData ResolveMovement(string spoken)
        {
            if (_metricData == null)
                return null;

            List<PerformanceScreen.PerformanceMetricData> all = _metricData.AllMetricData;

            var names = new List<string>();
            foreach (PerformanceScreen.PerformanceMetricData movement in all)
                names.Add(movement == null ? string.Empty : movement.DisplayName);

            // A negative index means no name matched. Null movements keep an empty name so indices
            // still line up with the full list.
            int index = MovementNameMatch.IndexOfBest(spoken, names);
            return index < 0 ? null : all[index];
        }

        /// <summary>
        /// Opens the statistics page over one movement, across the year.
        /// </summary>
        public bool ShowMovementOverTheYear(MetricID movement)
        {
            return _stats != null && _stats.ShowMovementOverTheYear(movement);
        }

        // Opens the statistics page over one movement, across the given range.
        public bool ShowMovement(MetricID movement, BadgeStatRange range)
        {
            return _stats != null && _stats.ShowMovement(movement, range);
        }

        /// <summary>
        /// Every movement that had something recorded on a day, and how much - for a day on the heatmap.
        /// </summary>
        public List<string> MovementsOn(DateTime day)
        {
            var lines = new List<string>();

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            if (_metricData == null || data == null)
                return lines;

            List<HomeResult> results = new PlayHistoryData(data).GetAllActivityResults();
            List<HomeResult> sessions = ActivityStageView.OnDay(results, day.Date);
            CultureInfo culture = Culture;

            // The same movement can appear in more than one category's list; it is counted once so
            // a day's figure is not repeated.
            var asked = new HashSet<MetricID>();
            foreach (PerformanceScreen.PerformanceMetricData movement in _metricData.AllMetricData)
            {
                if (movement == null || !asked.Add(movement.MetricID))
                    continue;

                double value = 0;
                foreach (HomeResult session in sessions)
                    value += PlayBuckets.MovementOf(session, movement.MetricID, movement.Unit);

                // Movements with nothing recorded that day are left out, so an empty day gives an
                // empty list.
                if (value > 0)
                    lines.Add($"{movement.DisplayName} {MovementStats.WrittenForAssistant(value, movement.Unit, culture)}");
            }

            return lines;
        }

        /// <summary>
        /// The display names of every movement in the list, each once.
        /// </summary>
        public List<string> MovementNames()
        {
            var names = new List<string>();

            if (_metricData == null)
                return names;

            foreach (PerformanceScreen.PerformanceMetricData movement in _metricData.AllMetricData)
                if (movement != null && !names.Contains(movement.DisplayName))
                    names.Add(movement.DisplayName);

            return names;
        }

        /// <summary>
        /// The whole of one movement's record on its own, for the voice assistant to answer about.
        ///
        /// Reads the totals the same way the cards do, so what is said and what is drawn cannot come back
        /// different.
        /// </summary>
        public HomeProgressReport.MovementLine BuildMovementLine(
            PerformanceScreen.PerformanceMetricData movement)
        {
            // Reads the culture once so every figure in the line is written the same way even if
            // the language switches mid-build.
            CultureInfo culture = Culture;

            var data = Globals.Singleton<PlayHistoryManager>.Instance;
            List<HomeResult> results = data == null
                ? null
                : new PlayHistoryData(data).GetAllActivityResults();

            // Totals only this one movement, but through the same reader the cards use.
            MovementTotals totals = MovementTotals.Current(results, new[] { movement.MetricID });

            return RecordLine(movement, totals.For(movement.MetricID), results, culture);
        }

        // One movement's figure at each span, then down by month.
        private static HomeProgressReport.MovementLine RecordLine(
            PerformanceScreen.PerformanceMetricData movement,
            MovementTotal total,
            IReadOnlyList<HomeResult> results,
            CultureInfo culture)
        {
            MetricUnit unit = movement.Unit;

            return new HomeProgressReport.MovementLine(
                movement.DisplayName,
                ForRecord(MovementStatKind.Today, total, unit, culture),
                ForRecord(MovementStatKind.Week, total, unit, culture),
                ForRecord(MovementStatKind.Month, total, unit, culture),
                ForRecord(MovementStatKind.Year, total, unit, culture),
                ForRecord(MovementStatKind.Global, total, unit, culture),
                ByMonth(movement, results, culture));
        }

        private static List<string> ByMonth(PerformanceScreen.PerformanceMetricData movement,
            IReadOnlyList<HomeResult> results, CultureInfo culture)
        {
            PlayBuckets month = PlayBuckets.Movement(movement.MetricID, movement.Unit,
                results, PlayBucketSize.Month);

            var lines = new List<string>();
            foreach (PlayBucket bucket in month.Buckets)
            {
                // Months that start after today are left out.
                if (bucket.Start > Today)
                    continue;

                lines.Add(
                    $"{StageDescriptionText.Month(bucket.Start)}: " +
                    $"{MovementStats.WrittenForAssistant(bucket.Value, movement.Unit, culture)}");
            }

            // The bucketing is oldest first; the describers read newest first.
            lines.Reverse();
            return lines;
        }

        // The span's figure written as a number, without its unit.
        private static string Written(MovementStatKind span, MovementTotal total, CultureInfo culture)
        {
            return MovementStats.Written(MovementStats.Amount(span, total), culture);
        }

        // The span's figure with its unit, as the assistant says it.
        private static string ForRecord(MovementStatKind span, MovementTotal total, MetricUnit unit, CultureInfo culture)
        {
            return MovementStats.TextForAssistant(MovementStats.Amount(span, total), unit, culture);
        }

        /// <summary>
        /// Hidden while the statistics page is open over the panel, shown again when it closes.
        /// </summary>
        protected override void OnSubPageChanged(bool pageOpen) => _statsButton.SetShown(!pageOpen);

        private void OpenStats()
        {
            TryFocusSubPage(HomeSubPageId.BadgeStats);
        }

        private void ApplyTitle()
        {
            string term = TitleTermFor(PanelId);

            // An empty term means PanelId is not one of the four badge panels.
            if (string.IsNullOrEmpty(term))
            {
                Debug.LogError($"The {PanelId} panel is not a badge panel, so this stage has no " +
                               "name to take.", this);
                return;
            }

            _stageTitle.SetTerm(term);
        }

        /// <summary>
        /// The translation this panel's title is taken from, by panel rather than by the order the
        /// panels come in - which is why the four share one prefab at all.
        /// </summary>
        public static string TitleTermFor(HomePanelId panel)
        {
            // Anything outside the four badge panels gets an empty term, which ApplyTitle reports
            // as an error.
            switch (panel)
            {
                case HomePanelId.Core: return TileNameRoot + "Core";
                case HomePanelId.Legs: return TileNameRoot + "Legs";
                case HomePanelId.Arms: return TileNameRoot + "Arms";
                case HomePanelId.Cognitive: return TileNameRoot + "Cognitive";
                default: return string.Empty;
            }
        }
    }
}
