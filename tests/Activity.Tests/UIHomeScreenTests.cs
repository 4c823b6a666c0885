/*
 * Tests the home screen's story round, its story choice, its place names and the results screen's
 * metric figures. HomeStoryRound.Gather asks each panel source for a story and reports one
 * HomeStoryRoundResult once every panel has answered. HomeStoryArbiter.Choose picks the winner
 * among those stories. The Story and DockPanel stubs stand in for real panels, and DockPanel's
 * flags make a panel answer late, throw or answer twice. UIRig is reset before and after each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltador.Serializable;
using Metrics;
using UI.HomeScreen.Panels;
using UI.PerformanceScreen;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The home screen's story round (each panel says what it has to tell, the strongest takes the stage), the names
    /// its panels and sub-pages are reached by, and the results screen's figures for a finished activity.
    /// </summary>
    [Collection("Engine")]
    public class UIHomeScreenTests : IDisposable
    {
        public UIHomeScreenTests()
        {
            UIRig.Reset();
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        /// <summary>
        /// A fixed story that differs only by its panel and its score, the two things these tests
        /// rank and check.
        /// </summary>
        private sealed class Story : IPanelStory
        {
            public Story(HomePanelId panel, int score) { Route = new HomeRoute(panel); Score = score; }
            public HomeRoute Route { get; }
            public int Score { get; }
            public StoryKind Kind => StoryKind.Default;
            public bool IsNews => false;
            public float? Progress => null;
            public string TermKey => "t";
            public object[] FormatArgs => Array.Empty<object>();
        }

        /// <summary>A panel at the dock; answers at once, later (when <see cref="Later"/> is set), or by throwing.</summary>
        private sealed class DockPanel : IPanelStorySource
        {
            public DockPanel(HomePanelId id, IPanelStory story) { Panel = id; CurrentStory = story; }
            public HomePanelId Panel { get; }
            public IPanelStory CurrentStory { get; }
            /// <summary>
            /// Later keeps the callback in Pending so the test can answer later. Throws makes
            /// Refresh fail. AnswersTwice sends a second story scoring 1000, which would win the
            /// round if a second answer were counted.
            /// </summary>
            public bool Later, Throws, AnswersTwice;
            public Action<IPanelStory> Pending;
            public int Replays;

            /// <summary>
            /// Throws is checked before Later, so a throwing panel never stores a Pending callback.
            /// </summary>
            public void Refresh(Action<IPanelStory> told)
            {
                if (Throws) throw new InvalidOperationException("broken panel");
                if (Later) { Pending = told; return; }
                told(CurrentStory);
                if (AnswersTwice) told(new Story(Panel, 1000));
            }

            /// <summary>
            /// Unlike Refresh, Replay ignores Throws, so a panel set to throw still answers on a
            /// replay round.
            /// </summary>
            public void Replay(Action<IPanelStory> told)
            {
                Replays++;
                told(CurrentStory);
            }
        }

        // ---- jobs ----

        [Fact]
        public void A_story_round_waits_for_every_panel_and_the_strongest_story_takes_the_stage()
        {
            // Mountain holds back its answer, so Gather must not report the round yet, as the
            // Assert.Empty below checks.
            var mountain = new DockPanel(HomePanelId.Mountain, new Story(HomePanelId.Mountain, 40)) { Later = true };
            var sources = new IPanelStorySource[]
            {
                new DockPanel(HomePanelId.Activity, new Story(HomePanelId.Activity, 25)),
                mountain,
                new DockPanel(HomePanelId.Core, new Story(HomePanelId.Core, 10)),
            };
            var results = new List<HomeStoryRoundResult>();

            HomeStoryRound.Gather(sources, results.Add);
            Assert.Empty(results);

            // The last answer completes the round at once. Mountain's 40 beats 25 and 10.
            mountain.Pending(mountain.CurrentStory);

            HomeStoryRoundResult round = Assert.Single(results);
            Assert.Same(mountain.CurrentStory, round.Winner);
            Assert.Equal(3, round.Stories.Count);
        }

        [Fact]
        public void The_results_screen_sums_each_described_metric_and_lists_the_most_important_first()
        {
            // numSquats has display priority 1 and timeToSuccess has 5. The expected order,
            // timeToSuccess first, shows that the higher number is listed first.
            var described = ScriptableObject.CreateInstance<PerformanceMetricDataList>();
            UIRig.Set(described, "_metricData", new List<PerformanceMetricData>
            {
                MetricData(MetricID.numSquats, MetricUnit.None, 1),
                MetricData(MetricID.timeToSuccess, MetricUnit.Time, 5),
            });
            var squats = new IntMetric(MetricID.numSquats);
            squats.SetValue(12);
            var moreSquats = new IntMetric(MetricID.numSquats);
            moreSquats.SetValue(8);
            // Both squat metrics are summed (12 + 8 = 20). Knee raises have no description and are
            // left out. 390 seconds is shown as "6.5", which is 390 / 60 minutes.
            var played = new List<IMetric> { squats, new IntMetric(MetricID.numKneeRaises), moreSquats,
                new TimeMetric(MetricID.timeToSuccess) { ValueAsTimeSpan = TimeSpan.FromSeconds(390) } };

            List<PerformanceMetricContainer> shown = described.GetDisplayedPerformanceMetrics(played);

            Assert.Equal(new[] { MetricID.timeToSuccess, MetricID.numSquats }, shown.Select(m => m.MetricID));
            Assert.Equal(new[] { "6.5", "20" }, shown.Select(m => m.DisplayValue));
        }

        // ---- rules and error paths ----

        [Fact]
        public void A_silent_or_broken_panel_counts_as_having_answered_and_a_second_answer_is_ignored()
        {
            // Arms throws, Core has no story, one source is null, and Legs answers twice. Only
            // Legs' first story, scoring 5, reaches the round; its 1000-point second answer is
            // dropped.
            var twice = new DockPanel(HomePanelId.Legs, new Story(HomePanelId.Legs, 5)) { AnswersTwice = true };
            var sources = new IPanelStorySource[]
            {
                new DockPanel(HomePanelId.Arms, new Story(HomePanelId.Arms, 50)) { Throws = true },
                new DockPanel(HomePanelId.Core, null),
                null,
                twice,
            };
            var results = new List<HomeStoryRoundResult>();

            HomeStoryRound.Gather(sources, results.Add);

            HomeStoryRoundResult round = Assert.Single(results);
            Assert.Same(twice.CurrentStory, Assert.Single(round.Stories));
            Assert.Same(twice.CurrentStory, round.Winner);
        }

        [Fact]
        public void A_returning_visit_replays_the_panels_and_no_panels_means_an_empty_round_at_once()
        {
            // The panel is set to throw, but replay: true calls Replay instead of Refresh, so it
            // answers once and wins. The empty source list still reports a round, with no winner
            // and no stories.
            var panel = new DockPanel(HomePanelId.Activity, new Story(HomePanelId.Activity, 3)) { Throws = true };
            HomeStoryRoundResult? replayed = null, empty = null;

            HomeStoryRound.Gather(new IPanelStorySource[] { panel }, r => replayed = r, replay: true);
            HomeStoryRound.Gather(Array.Empty<IPanelStorySource>(), r => empty = r);

            Assert.Equal(1, panel.Replays);
            Assert.Same(panel.CurrentStory, replayed.Value.Winner);
            Assert.Null(empty.Value.Winner);
            Assert.Empty(empty.Value.Stories);
        }

        [Fact]
        public void Only_a_positive_score_can_win_and_ties_are_drawn_between_the_tied_alone()
        {
            var core = new Story(HomePanelId.Core, 30);
            var activity = new Story(HomePanelId.Activity, 30);
            // Scores are 0, 30, null, 12 and 30. The zero and the null are excluded, and the two
            // 30s tie, so the draw callback gets 2.
            var stories = new IPanelStory[] { new Story(HomePanelId.Legs, 0), core, null, new Story(HomePanelId.Arms, 12), activity };
            var drawnAmong = new List<int>();

            // A round whose only scores are zero or null has no winner.
            Assert.Null(HomeStoryArbiter.Choose(new IPanelStory[] { new Story(HomePanelId.Mountain, 0), null }, _ => 0));
            IPanelStory first = HomeStoryArbiter.Choose(stories, n => { drawnAmong.Add(n); return 0; });
            // A draw of 7, past the two tied stories, still yields the one with the higher panel
            // id.
            IPanelStory beyond = HomeStoryArbiter.Choose(stories, n => 7);

            Assert.Equal(new[] { 2 }, drawnAmong);
            // The tie is laid out in panel order before the draw, whatever order the panels answered in.
            Assert.Equal(new[] { activity.Route.Panel, core.Route.Panel }.Min(), first.Route.Panel);
            Assert.Equal(new[] { activity.Route.Panel, core.Route.Panel }.Max(), beyond.Route.Panel);
        }

        [Theory]
        [InlineData("  Core Statistics ", HomePanelId.Core, HomeSubPageId.BadgeStats)]
        public void A_place_is_found_by_its_name_however_it_is_spelled(string key, HomePanelId panel, HomeSubPageId page)
        {
            // "  Core Statistics " maps to Core/BadgeStats. Its key is the name trimmed and
            // lower-cased, with spaces and hyphens turned into underscores: "core_statistics".
            Assert.True(HomeRouteNames.TryParse(key, out HomeRoute route));
            Assert.Equal(new HomeRoute(panel, page), route);
            Assert.Equal(key.Trim().ToLowerInvariant().Replace(' ', '_').Replace('-', '_'), HomeRouteNames.KeyFor(route));
        }

        [Fact]
        public void An_unknown_place_is_not_found_and_an_unnamed_page_is_labelled_under_its_panel()
        {
            // A slash is not accepted between the panel and page names, and a blank name matches
            // nothing.
            Assert.False(HomeRouteNames.TryParse("core/statistics", out _));
            Assert.False(HomeRouteNames.TryParse(" ", out _));

            // LabelFor falls back to the enum names joined by " / ". TagFor uses the display
            // names, and KeyFor gives "" for a route that has no name.
            Assert.Equal("Mountain / BadgeStats", HomeRouteNames.LabelFor(new HomeRoute(HomePanelId.Mountain, HomeSubPageId.BadgeStats)));
            Assert.Equal("[Home Screen: Core badges / Statistics]", HomeRouteNames.TagFor(new HomeRoute(HomePanelId.Core, HomeSubPageId.BadgeStats)));
            Assert.Equal("", HomeRouteNames.KeyFor(new HomeRoute(HomePanelId.Mountain, HomeSubPageId.ActivityCalendar)));
        }

        [Theory]
        [InlineData(0, "12 squats in your last session")]
        [InlineData(-1, "12 squats last week")]
        [InlineData(-4, "12 squats the week before")]
        public void A_metric_summary_names_the_session_or_week_it_covers(int weekOffset, string expected)
        {
            // Offset 0 speaks of the last session, -1 of last week, and -4 of "the week before". A
            // positive offset throws.
            var squats = new IntMetric(MetricID.numSquats);
            squats.SetValue(12);
            var container = new PerformanceMetricContainer(new List<IMetric> { squats }, MetricData(MetricID.numSquats, MetricUnit.None, 1));

            Assert.Equal(expected, container.GetFullSummary(weekOffset));
            Assert.Throws<Exception>(() => container.GetFullSummary(1));
        }

        /// <summary>
        /// Builds a metric description by setting its private serialized fields through UIRig.Set.
        /// </summary>
        private static PerformanceMetricData MetricData(MetricID id, MetricUnit unit, int priority)
        {
            var data = ScriptableObject.CreateInstance<PerformanceMetricData>();
            UIRig.Set(data, "_metricID", id);
            UIRig.Set(data, "_unit", unit);
            UIRig.Set(data, "_displayPriority", priority);
            return data;
        }
    }
}
