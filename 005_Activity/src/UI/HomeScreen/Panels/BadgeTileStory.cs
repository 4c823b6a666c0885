using System;
using System.Collections.Generic;
using General.Badges;
using Jaltador.Serializable;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// What the badge tile says, and the one screen a tap on it opens.<br/>
    /// The tile has a list of possible stories, each scored by how worth telling it is.
    /// </summary>
    public readonly struct BadgeTileStory : IPanelStory
    {
        const string TermRoot = "HomeScreen/BadgeTile/Story/";
        const string MaxLevelTerm = "Progression/Badges/MaxLevel";

        // Score of an above-average story that was already said today.
        const int AboveAverageSaidScore = 5;

        // How far through the threshold still counts as "over halfway".
        const float HalfwayFraction = 0.5f;

        // Enough of their days missed that noticing it is fair.
        const int MinimumDaysToNotice = 5;

        public BadgeStoryType Type { get; }

        public HomePanelId Panel { get; }

        public BadgeType Badge { get; }

        public BadgeType NextBadge { get; }

        public int Minutes { get; }

        /// <summary>Where it opens. Only stories that bring a number to a screen send them to it.</summary>
        public HomeRoute Route
        {
            get
            {
                // A route is only given for news, milestones and an above-average line with a
                // known movement. Anything else, including an above-average line with no id, opens
                // the panel itself.
                return Type switch
                {
                    BadgeStoryType.MovementMilestone => HomeRoute.ToPanelOver(Panel, MovementStatKind.Global),

                    BadgeStoryType.AboveAverage when MovementId != Metrics.MetricID.None
                        => HomeRoute.ToMovement(Panel, MovementId, BadgeStatRange.Year),

                    BadgeStoryType.MovementNews when News.Type == MovementNewsType.MonthSoFar
                        => HomeRoute.ToPanelOver(Panel, MovementStatKind.Month),
                    BadgeStoryType.MovementNews
                        => HomeRoute.ToMovement(Panel, News.Movement, News.Range),

                    _ => new HomeRoute(Panel)
                };
            }
        }

        /// <summary>
        /// How much each of these is worth saying, against the list's other tellings.
        /// </summary>
        public int Score
        {
            get
            {
                return Type switch
                {
                    BadgeStoryType.MovementMilestone => 40,
                    BadgeStoryType.BadgeEarned => 35,

                    // Only the first telling ranks with a newly earned badge.
                    BadgeStoryType.MaxLevel => IsFirstTelling ? 35 : 15,

                    BadgeStoryType.Neglected => 19,

                    // Worth far less once something else has already said it today.
                    BadgeStoryType.AboveAverage => SaidToday ? AboveAverageSaidScore : 19,
                    BadgeStoryType.Halfway => 16,

                    BadgeStoryType.MinutesThisMonth => 14,

                    BadgeStoryType.MovementNews => CountdownScore.For(Minutes),

                    _ => CountdownScore.For(Minutes)
                };
            }
        }

        /// <summary>
        /// How the tile frames it.
        /// </summary>
        public StoryKind Kind
        {
            get
            {
                return Type switch
                {
                    BadgeStoryType.BadgeEarned => StoryKind.New,
                    // News the first time it is told; after that it is just how the tile reads.
                    BadgeStoryType.MaxLevel => IsFirstTelling ? StoryKind.New : StoryKind.Sticky,
                    BadgeStoryType.MovementMilestone => StoryKind.New,

                    // News on the day it happened; later re-tells are plain.
                    BadgeStoryType.MovementNews => News.IsAfterActivity ? StoryKind.New : StoryKind.Default,

                    BadgeStoryType.AboveAverage => StoryKind.Sticky,

                    BadgeStoryType.Neglected => StoryKind.Sticky,

                    _ => StoryKind.Default
                };
            }
        }

        /// <summary>Whether this is news to them, so the tile knows what it may claim.</summary>
        public bool IsNews => Kind == StoryKind.New;

        /// <summary>
        /// The max-level tile is shown for the first time since the top badge was earned.
        /// False on every later visit.
        /// </summary>
        public bool IsFirstTelling { get; }

        /// <summary>
        /// Already said to them today by something that announces movements.
        /// </summary>
        public bool SaidToday { get; }

        /// <summary>Progress through the current tier, for the partial glow.</summary>
        public float? Progress { get; }

        /// <summary>
        /// At max level there is no next tier to draw beside the current one.
        /// </summary>
        public bool DrawsBadgePair => Type != BadgeStoryType.MaxLevel;

        public string TermKey => Type switch
        {
            BadgeStoryType.MaxLevel => MaxLevelTerm,
            BadgeStoryType.BadgeEarned => TermRoot + "Earned" + Badge,
            BadgeStoryType.Halfway => TermRoot + "Halfway",
            BadgeStoryType.Neglected => TermRoot + "Neglected",
            BadgeStoryType.MovementMilestone => TermRoot + "MovementMilestone",

            BadgeStoryType.AboveAverage => TermRoot + "AboveAverage",

            // Shared with the month total phrasing, so the number always reads the same way.
            BadgeStoryType.MinutesThisMonth => MonthTotal.Term,

            BadgeStoryType.MovementNews => TermRoot + "Movement" + News.Type,

            _ => TermRoot + "Next" + NextBadge
        };

        public object[] FormatArgs => Type switch
        {
            BadgeStoryType.Climbing => new object[] { Minutes },
            BadgeStoryType.MinutesThisMonth => MonthTotal.Args,
            BadgeStoryType.Neglected => new object[] { DaysWithout },

            // The amount, then its unit as its own term.
            BadgeStoryType.MovementMilestone
                => new object[] { (int)Milestone.Amount, new StoryTerm(Milestone.Term) },

            BadgeStoryType.AboveAverage
                => new object[] { new StoryTerm(MovementTerm) },

            BadgeStoryType.MovementNews
                => new object[] { News.Amount, new StoryTerm(News.Term) },

            _ => Array.Empty<object>()
        };

        /// <summary>The milestone this tile is about, for MovementMilestone only.</summary>
        public MovementMilestoneReached Milestone { get; }

        /// <summary>Which activity this tile is about, for AboveAverage only, as its own term.</summary>
        public string MovementTerm { get; }

        /// <summary>Which movement this tile is about, for AboveAverage only, as its id.</summary>
        public Metrics.MetricID MovementId { get; }

        public MovementNews News { get; }
        public int DaysWithout { get; }

        /// <summary>
        /// The month's total, phrased as a duration.
        /// </summary>
        DurationFigure MonthTotal
            => DurationFigure.Of(MonthMinutes, TermRoot + "MonthTotal");

        public int MonthMinutes { get; }

        BadgeTileStory(BadgeStoryType type, HomePanelId panel, BadgeType badge, BadgeType nextBadge,
            int minutes, float? progress,
            bool isFirstTelling = false, int monthMinutes = 0, int daysWithout = 0,
            MovementMilestoneReached milestone = default, string movementTerm = null,
            bool saidToday = false, MovementNews news = default,
            Metrics.MetricID movementId = Metrics.MetricID.None)
        {
            Type = type;
            Panel = panel;
            Badge = badge;
            NextBadge = nextBadge;
            Minutes = minutes;
            Progress = progress;
            IsFirstTelling = isFirstTelling;
            MonthMinutes = monthMinutes;
            DaysWithout = daysWithout;
            Milestone = milestone;
            MovementTerm = movementTerm;
            SaidToday = saidToday;
            News = news;
            MovementId = movementId;
        }
        #region Assistant

        /// <summary>
        /// The tile's story as an English fact for the assistant, or null if it has none.
        /// </summary>
        public string AssistantFact => AssistantFactFor(Type, Panel, Badge, NextBadge, Minutes, DaysWithout);

        /// <summary>
        /// Only the max-level, halfway and neglected stories give the assistant a fact.
        /// </summary>
        public static string AssistantFactFor(BadgeStoryType type, HomePanelId panel,
            BadgeType badge, BadgeType nextBadge, int minutes, int daysWithout)
        {
            // The panel's enum name is lowercased into the English sentence, so renaming a panel
            // changes the wording.
            string moveName = panel.ToString().ToLowerInvariant();
            return type switch
            {
                BadgeStoryType.MaxLevel =>
                    $"Diamond, the top {moveName} badge, is already earned this month. There is nothing higher to earn in it until the month resets.",

                BadgeStoryType.Halfway =>
                    $"More than halfway from {(badge == BadgeType.New ? "the start" : badge.ToString())} to {nextBadge} on the {moveName} badge "
                    + $"this month, with {minutes} minutes to go.",

                BadgeStoryType.Neglected =>
                    $"Their last {daysWithout} exercise days had no {moveName} activity in them.",

                _ => null
            };
        }
        #endregion

        /// <summary>
        /// Which stories this tile is allowed to tell today.<br/>
        /// The baseline (MaxLevel, BadgeEarned or Climbing) is always told. The rest are lines
        /// that say something the bar itself cannot, and only fire when that is true.
        /// </summary>
        /// <param name="facts">
        /// The facts are taken as data rather than read in here, so this can be checked without
        /// the game running.
        /// </param>
        public static IReadOnlyList<BadgeTileStory> Candidates(
            HomePanelId panel,
            BadgeInfoContainer badge,
            BadgeType announced,
            BadgeStoryFacts facts = default,
            MovementMilestoneReached milestone = default,
            bool aboveAverageSaidToday = false,
            IReadOnlyList<MovementNews> news = null)
        {
            var baseline = Build(panel, badge, announced);
            var told = new List<BadgeTileStory> { baseline };

            // Only a milestone carrying a value is told. It shares the baseline's badge, minutes
            // and progress, so it is added even at max level or on a newly earned badge.
            if (milestone.HasValue)
            {
                told.Add(new BadgeTileStory(BadgeStoryType.MovementMilestone, panel, baseline.Badge, baseline.NextBadge,
                    baseline.Minutes, baseline.Progress, milestone: milestone));
            }

            // A tile at max level or with a newly earned badge has nothing else to add.
            if (baseline.Type != BadgeStoryType.Climbing)
            {
                // The milestone, if any, is kept here. Only Climbing goes on to the other lines.
                return told;
            }

            // Dated news goes ahead of everything else.
            if (news != null && news.Count > 0)
            {
                var dated = new List<BadgeTileStory>(news.Count);
                var afterActivity = false;
                foreach (var item in news)
                {
                    // Items with no value are dropped here as well, so a list of only empty news
                    // adds nothing and the other lines still run.
                    if (!item.HasValue) continue;

                    dated.Add(new BadgeTileStory(BadgeStoryType.MovementNews, panel, baseline.Badge, baseline.NextBadge,
                        baseline.Minutes, baseline.Progress, news: item));
                    // One news item after activity is enough to end the list after the news,
                    // whichever position it holds.
                    afterActivity |= item.IsAfterActivity;
                }
                // News goes in at the front, so the list begins with news in the given order, then
                // the baseline, then the lines added below.
                told.InsertRange(0, dated);

                // News from the movement just done leaves no room for the other lines.
                if (afterActivity)
                {
                    return told;
                }
            }

            // Five or more days is the cutoff. Four days adds no line.
            if (facts.ActiveDaysWithout >= MinimumDaysToNotice)
            {
                told.Add(new BadgeTileStory(BadgeStoryType.Neglected, panel, baseline.Badge, baseline.NextBadge,
                    baseline.Minutes, baseline.Progress, daysWithout: facts.ActiveDaysWithout));
            }

            // The term alone decides whether this line is added. The id only changes where a tap
            // leads.
            if (!string.IsNullOrEmpty(facts.AboveAverageTerm))
            {
                told.Add(new BadgeTileStory(BadgeStoryType.AboveAverage, panel, baseline.Badge, baseline.NextBadge,
                    baseline.Minutes, baseline.Progress,
                    movementTerm: facts.AboveAverageTerm, saidToday: aboveAverageSaidToday,
                    movementId: facts.AboveAverageMovement));
            }

            // Progress is null only at max level, which never gets this far. A clamped value of
            // 0.5 or more counts, e.g. 0.5 of a 60 minute tier.
            if (baseline.Progress >= HalfwayFraction)
            {
                told.Add(new BadgeTileStory(BadgeStoryType.Halfway, panel, baseline.Badge, baseline.NextBadge,
                    baseline.Minutes, baseline.Progress));
            }

            var monthMinutes = MonthMinutesOf(badge);
            // A month with under one whole minute, e.g. 0.9 minutes floored to 0, gets no total
            // line.
            if (monthMinutes > 0)
            {
                told.Add(new BadgeTileStory(BadgeStoryType.MinutesThisMonth, panel, baseline.Badge, baseline.NextBadge,
                    baseline.Minutes, baseline.Progress, monthMinutes: monthMinutes));
            }

            return told;
        }

        /// <summary>
        /// This month's running total, rounded down to whole minutes.
        /// </summary>
        static int MonthMinutesOf(BadgeInfoContainer badge) => Mathf.FloorToInt((float)badge.TotalTime.TotalMinutes);

        /// <summary>
        /// The baseline story with no news and no candidates, for callers that only want to
        /// know where the tile stands right now.
        /// </summary>
        public static BadgeTileStory Build(HomePanelId panel, BadgeInfoContainer badge, BadgeType announced)
        {
            var current = badge.BadgeType;
            // Diamond and anything ranked above it both count as max level, so next is never a
            // tier past the top.
            if (current >= BadgeType.Diamond)
            {
                // First telling only while Diamond is above the announced tier. Once the teller
                // records Diamond as announced, later tells score 15 and read as Sticky.
                return new BadgeTileStory(BadgeStoryType.MaxLevel, panel, current, current, 0, null,
                    isFirstTelling: current > announced);
            }

            // This relies on the tiers being consecutive enum values, e.g. the tier after one at
            // value 2 is value 3.
            var next = current + 1;
            // Progress is clamped into 0..1, so a value past 1 still draws a full bar and still
            // passes the halfway check.
            var percent = Mathf.Clamp01(badge.PercentCompletion);
            var remaining = BadgeVariables.TimeRequiredToUpgradeBadge(current) - badge.TimeAccumulatedThisLevel;
            // Rounded up and never below 1, so the tile never says zero minutes to go. For
            // example, 0.2 minutes left reads as 1, and overshoot reads as 1.
            var minutes = Mathf.Max(1, Mathf.CeilToInt((float)remaining.TotalMinutes));

            // A tier above the one already announced is news.
            var type = current > announced ? BadgeStoryType.BadgeEarned : BadgeStoryType.Climbing;
            return new BadgeTileStory(type, panel, current, next, minutes, percent);
        }
    }
}
