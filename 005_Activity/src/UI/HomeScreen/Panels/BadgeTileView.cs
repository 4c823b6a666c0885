using System;
using System.Collections.Generic;
using General;
using TimeProvider = General.TimeProvider;
using General.Badges;
using General.PlayHistory;
using I2.Loc;
using Jaltador.Serializable;
using Metrics;
using UI.PerformanceScreen;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One panel's slot in the main screen: its badge pair, and the sentence that says where it
    /// stands.
    ///
    ///  - <see cref="_tile"/> .......... the part of the screen this reports into
    ///  - <see cref="_badgeData"/> ..... which picture each badge is drawn with
    ///  - <see cref="_metricData"/> .... optional: which movements this category has and what each is called
    ///  - <see cref="_badgeFrom"/> ..... the medal that is earned
    ///  - <see cref="_badgeTo"/> ....... the medal being worked towards
    /// </summary>
    public class BadgeTileView : HomeScreenTileView
    {
        [SerializeField] private HomeScreenTile _tile;
        [SerializeField] private BadgeDataList _badgeData;

        [Tooltip(
            "Which movements belong to which category, and what each is called. The same asset the " +
            "stage behind this tile reads, so the tile and the cards can never disagree about which " +
            "movements a category has. Optional: without it the tile simply has nothing to say " +
            "about movements.")]
        [SerializeField] private PerformanceMetricDataList _metricData;

        [Header("The pair")]
        [Tooltip("The medal the month has earned so far.")]
        [SerializeField] private BadgeMedalView _badgeFrom;
        [Tooltip(
            "The medal being worked towards. Hidden along with the one beside it at Diamond, where " +
            "there is no next badge to picture.")]
        [SerializeField] private BadgeMedalView _badgeTo;

        /// <summary>
        /// The localisation terms for a movement's summary and for its name, by metric.
        /// </summary>
        private const string SummaryTerm = "Stats/Metric/{0}Summary";
        private const string NameTerm = "Stats/Metric/{0}DisplayName";

        /// <summary>
        /// Looked up by panel on each read rather than held, so every tile for the same panel
        /// shares one memory of what it last told.
        /// </summary>
        private BadgeTileStoryTeller StoryTeller =>
            HomeStoryMemory.Badge(_tile.PanelId);

        public override HomePanelId Panel => _tile.PanelId;
        public override IPanelStory CurrentStory => StoryTeller.CurrentStory;

        private void OnEnable()
        {
            // Subscribed here and dropped in OnDisable, so a disabled tile never redraws; the pair
            // must stay matched or handlers pile up across enables.
            BadgeManager.Instance.BadgeProgressChanged += HandleProgressChanged;

            // A language change redraws the story the tile was showing.
            LocalizationManager.OnLocalizeEvent += Relocalize;
        }

        private void OnDisable()
        {
            BadgeManager.Instance.BadgeProgressChanged -= HandleProgressChanged;
            LocalizationManager.OnLocalizeEvent -= Relocalize;
            // Leaving the screen ends this visit, so PlayArrival on the next visit waits until the
            // tile has been drawn again.
            ForgetVisit();
        }

        public override void Refresh(Action<IPanelStory> told)
        {
            // Only Refresh spends news; every other path reads with spendNews false so the month's
            // news is not used up by a redraw.
            Read(spendNews: true, told);
        }

        /// <summary>
        /// Draws the story already told again, or reads one afresh - without spending news - where
        /// none has been told yet.
        /// </summary>
        public override void Replay(Action<IPanelStory> told)
        {
            if (!StoryTeller.HasCurrent)
            {
                Read(spendNews: false, told);
                return;
            }

            Apply(StoryTeller.Current);
            told?.Invoke(StoryTeller.Current);
        }

        /// <summary>
        /// Works out what this tile says, and draws it.
        /// </summary>
        private void Read(bool spendNews, Action<IPanelStory> told)
        {
            // Without the player's settings there is nothing to say yet.
            if (!GlobalBehaviours.Global.HasUserSettings)
            {
                // Null tells the caller there is no story, and nothing is drawn over what the tile
                // already shows.
                told?.Invoke(null);
                return;
            }

            BadgeCategory category = CategoryFor(_tile.PanelId);
            if (category == BadgeCategory.None)
            {
                // Not a tile that counts a badge - there is nothing here to say. Said rather than
                // refused quietly, because a panel wired to this tile that is meant to count one
                // would otherwise say nothing with nothing to say why.
                Debug.LogError($"The {_tile.PanelId} panel has no badge category, so its tile has " +
                               $"nothing to count.", this);
                told?.Invoke(null);
                return;
            }

            var snapshot = BadgeManager.Instance.GetSnapshotOfBadge(category);
            // The teller keeps this as Current, and what was Current before becomes Previous,
            // which PlayArrival walks from.
            BadgeTileStory story = StoryTeller.Tell(snapshot, spendNews, Facts(category));

            Apply(story);
            told?.Invoke(story);
        }

        /// <summary>
        /// What the story draws on beyond the badge itself: the days active without this category,
        /// each movement's milestone, the movement furthest above its average and the month's news.
        /// <see cref="BadgeStoryFacts.None"/> where nothing has been played; without a metric asset
        /// only the gap is known.
        /// </summary>
        private BadgeStoryFacts Facts(BadgeCategory category)
        {
            IReadOnlyList<HomeResult> results = HomePlayHistory.Results;
            if (results.Count == 0)
            {
                return BadgeStoryFacts.None;
            }

            int gap = CategoryGap.ActiveDaysWithout(results, category);

            if (_metricData == null)
            {
                // The gap needs only the play history, so it is still told without the metric
                // asset.
                return new BadgeStoryFacts(gap, null, null, null, MetricID.None);
            }

            List<PerformanceMetricData> movements = _metricData.GetDisplayedMetricsForCategory(category);
            if (movements == null || movements.Count == 0)
            {
                return new BadgeStoryFacts(gap, null, null, null, MetricID.None);
            }

            DateTime today = TimeProvider.LocalNow;
            // Read once and passed to every helper, so milestones, highlight and news all measure
            // the same month even across midnight.
            MetricID highlighted = AboveAverage(movements, results, today);

            return new BadgeStoryFacts(
                gap,
                Milestones(movements, results, today),
                highlighted == MetricID.None ? null : NameTermFor(highlighted),
                News(movements, results, today, HomeStoryMemory.Stage.Arrival),
                highlighted);
        }

        /// <summary>
        /// What each movement has done this month that is worth telling - after an activity, or on
        /// login - in telling order. Nothing when there is no arrival to tell of.
        /// </summary>
        private static List<MovementNews> News(IReadOnlyList<PerformanceMetricData> movements,
            IReadOnlyList<HomeResult> results, DateTime today, HomeStoryArrival arrival)
        {
            List<MovementNews> news = new();
            // Checked before any month is read, so no movement work is done when there is nothing
            // to tell.
            if (arrival == HomeStoryArrival.None) return news;

            bool afterActivity = arrival == HomeStoryArrival.AfterActivity;

            foreach (PerformanceMetricData movement in movements)
            {
                if (movement == null) continue;

                MovementMonth month = MovementMonth.Read(today, results, movement.MetricID, movement.Unit,
                    SummaryTermFor(movement.MetricID));

                if (afterActivity)
                {
                    news.AddRange(MovementNews.AfterActivity(month));
                }
                else
                {
                    MovementNews beat = MovementNews.OnLogin(month);
                    // A login tells at most one beat per movement, where an activity can add
                    // several.
                    if (beat.HasValue) news.Add(beat);
                }
            }

            return MovementNews.InTellingOrder(news);
        }

        /// <summary>
        /// Where each movement's lifetime total stands against its target, read from one overview
        /// of all the category's movements.
        /// </summary>
        private static List<MovementMilestoneReached> Milestones(IReadOnlyList<PerformanceMetricData> movements,
            IReadOnlyList<HomeResult> results, DateTime today)
        {
            List<MetricID> metrics = new(movements.Count);
            foreach (PerformanceMetricData movement in movements)
            {
                if (movement != null) metrics.Add(movement.MetricID);
            }

            // One overview for all movements, rather than one pass over the history per movement.
            MovementTotals totals = MovementTotals.AsOf(today, results, metrics);

            List<MovementMilestoneReached> reached = new(movements.Count);
            foreach (PerformanceMetricData movement in movements)
            {
                if (movement == null) continue;

                // In display units, the same as the target it is compared with.
                double lifetime = MetricTools.ToDisplayUnits((float)totals.For(movement.MetricID).Lifetime,
                    movement.Unit);

                reached.Add(new MovementMilestoneReached(SummaryTermFor(movement.MetricID),
                    global::General.PlayHistory.MovementMilestone.Reached(lifetime, TargetIn(movement))));
            }

            return reached;
        }

        /// <summary>
        /// The movement whose month sits furthest above its own average: this month's value through
        /// <see cref="MovementNews.Whole"/> exceeds the average through the same rounding, with the
        /// largest ratio of one to the other. The comparison is within a movement, so each
        /// movement's own unit stands alone.
        /// </summary>
        private static MetricID AboveAverage(IReadOnlyList<PerformanceMetricData> movements,
            IReadOnlyList<HomeResult> results, DateTime today)
        {
            MetricID highlighted = MetricID.None;
            // Starting at 1 means a movement only wins with a ratio above 1, and on a tie the
            // earlier movement keeps the place.
            double highestRatio = 1d;

            foreach (PerformanceMetricData movement in movements)
            {
                if (movement == null) continue;

                PlayBuckets months = PlayBuckets.MovementOver(today, today, movement.MetricID, movement.Unit,
                    results, PlayBucketSize.Month);

                // A zero or missing average would make the ratio undefined, so such a movement is
                // never highlighted.
                if (!months.HasAverage || months.Average <= 0) continue;

                double value = ValueFor(months, today);
                // Compared after rounding, so 10.4 against an average of 10.1 is not called above
                // average when both show as 10.
                if (MovementNews.Whole(value) <= MovementNews.Whole(months.Average)) continue;

                double ratio = value / months.Average;
                if (ratio <= highestRatio) continue;

                highestRatio = ratio;
                highlighted = movement.MetricID;
            }

            return highlighted;
        }

        /// <summary>
        /// The value of the month being measured: the bucket that starts in today's month, or
        /// nothing where there is none.
        /// </summary>
        private static double ValueFor(PlayBuckets months, DateTime today)
        {
            foreach (PlayBucket bucket in months.Buckets)
            {
                // Matched on year and month, not the whole date, since a bucket starts on the
                // month's first day rather than today.
                if (bucket.Start.Year == today.Year && bucket.Start.Month == today.Month)
                {
                    return bucket.Value;
                }
            }

            // No bucket this month counts as nothing played, which never beats a positive average.
            return 0d;
        }

        /// <summary>
        /// A movement's target in display units, for
        /// <see cref="MovementMilestone.Reached"/>.
        /// </summary>
        private static double TargetIn(PerformanceMetricData movement)
        {
            return MetricTools.ToDisplayUnits(movement.TargetValue, movement.Unit);
        }

        private static string SummaryTermFor(MetricID movement)
        {
            return string.Format(SummaryTerm, movement);
        }

        private static string NameTermFor(MetricID movement)
        {
            return string.Format(NameTerm, movement);
        }

        private void HandleProgressChanged()
        {
            Redraw();
        }

        private void Redraw()
        {
            Read(spendNews: false, told: null);
        }

        private void Relocalize()
        {
            // A language change redraws the story already told in the new wording, rather than
            // reading a new one that might change what it says.
            if (StoryTeller.HasCurrent)
            {
                Apply(StoryTeller.Current);
            }
            else
            {
                Redraw();
            }
        }

        private void Apply(BadgeTileStory story)
        {
            DrawPair(story);
            // Text, progress and news flag come from the same story, so the tile never shows one
            // story's words with another's bar.
            _tile.SetStory(PanelStoryText.Format(story), story.Progress, story.IsNews);
            MarkDrawn();
        }

        private void DrawPair(BadgeTileStory story)
        {
            if (!story.DrawsBadgePair)
            {
                _badgeFrom.Hide();
                _badgeTo.Hide();
                return;
            }

            // The medal the month has earned so far. Where it has no picture, it is not shown.
            BadgeData from = _badgeData.GetDataForBadge(story.Badge);
            // A badge with no picture, such as before any is earned, leaves its slot empty while
            // the next badge is still shown.
            if (from.Sprite == null)
            {
                _badgeFrom.Hide();
            }
            else
            {
                _badgeFrom.Show(from);
            }

            _badgeTo.Show(_badgeData.GetDataForBadge(story.NextBadge));
        }

        /// <summary>
        /// Which badge category a panel counts, or <see cref="BadgeCategory.None"/> where its tile
        /// does not count one at all.
        /// </summary>
        public static BadgeCategory CategoryFor(HomePanelId panel)
        {
            switch (panel)
            {
                case HomePanelId.Core:      return BadgeCategory.Core;
                case HomePanelId.Legs:      return BadgeCategory.Legs;
                case HomePanelId.Arms:      return BadgeCategory.Arms;
                case HomePanelId.Cognitive: return BadgeCategory.Cognitive;
                // Any other panel counts no badge; Read logs this rather than drawing.
                default:                    return BadgeCategory.None;
            }
        }

        /// <summary>
        /// Walks the tile from the story told before to the story told now, once it has been drawn
        /// on this visit. Nothing when there is no earlier story or nothing to walk.
        /// </summary>
        public override void PlayArrival()
        {
            // Without an earlier story there is nothing to walk from, and before the tile is drawn
            // there is nothing on screen to animate.
            if (!StoryTeller.HasPrevious || !DrawnThisVisit)
            {
                return;
            }

            BadgeTileStory before = StoryTeller.Previous;
            BadgeTileStory now = StoryTeller.Current;

            IReadOnlyList<WalkSegment> walk = PanelStoryWalk.Plan(before.Progress, now.Progress,
                (int)now.Badge - (int)before.Badge);
            if (walk.Count == 0)
            {
                return;
            }

            // The pair starts as it was, and is swapped to today's once the walk settles.
            DrawPair(before);

            _tile.Arrive(PanelStoryText.Format(before), before.Progress,
                PanelStoryText.Format(now), now.Progress, now.IsNews, walk, 0.7f,
                () => DrawPair(now));
        }
    }
}
