using AIAgent;
using System;
using System.Collections;
using Badges = General.Badges;
using General;
using TimeProvider = General.TimeProvider;
using Metrics;
using System.Collections.Generic;
using UI.PerformanceScreen;
using UnityEngine;
using Globals = General.Globals;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Tells the assistant what the home screen is showing, and hands it the story the screen
    /// opened on.
    ///
    /// The descriptions are asked of the panels rather than read off the widgets.
    /// </summary>
    public class HomeScreenAIContext : ValvotixMonoBehaviour
    {
        [SerializeField] private HomeScreenRootPanel _root;

        [SerializeField] private HomeStoryDirector _director;

        [SerializeField] private HomeScreenStageDock _stageDock;

        [Tooltip("How long to hold the greeting waiting for the panels to read their own data. The round is normally over in well " +
                 "under a second; this is the backstop for the arrival where something it depends on never answers, so that a lost " +
                 "round costs the opening line its highlight rather than costing the user their greeting.")]
        [SerializeField] private float _storyWaitSeconds = 5f;

        private static AIAgentManager Agent { get => Globals.Singleton<AIAgentManager>.Instance; }

        private AIAgentAppContext _screenContext;

        private HomeRoute _reported;
        private bool      _hasReported;
        private Coroutine _backstop;

        // The round answered for, by its number rather than by reference.
        private int _reportedRound;

        void OnEnable()
        {
            if (_root == null || _director == null || _stageDock == null)
            {
                Debug.LogError("[HomeScreenAIContext] Not wired to the home screen's root panel, story director and stage dock, so the " +
                               "assistant will not be told what this screen is showing.", this);
                enabled = false;
                return;
            }

            if (Agent == null)
                return;

            // The context is registered with the tag for the route already current, so the
            // assistant has a location before any round lands or Update runs.
            _screenContext = Agent.AddAIAppContext(this, HomeRouteNames.TagFor(_root.CurrentRoute), false);
            // Cleared so the first Update describes the route even if it matches the one reported
            // on an earlier enable.
            _hasReported   = false;

            // Subscribed before the finished-round check below, so a round ending after that check
            // still reaches HandleRound.
            _director.RoundComplete += HandleRound;

            // A round that finished while this object was inactive is handled now. Otherwise the
            // greeting is held until the round lands, with a backstop for a round that never does.
            if (!_director.RoundInFlight && _director.RoundsFinished != _reportedRound)
            {
                HandleRound(_director.Round);
                return;
            }

            // Held only on this path; HandleRound or the backstop is what lets the greeting
            // through again.
            Agent.HoldGreetingForHomeStory();
            _backstop = StartCoroutine(GiveUpEventually());
        }

        void OnDisable()
        {
            if (_director != null)
                _director.RoundComplete -= HandleRound;

            if (Agent == null)
                return;

            // Passing null stops the backstop and clears any highlight, so a greeting held by this
            // object is not left held after it goes away.
            ReleaseTheHold(null);
            Agent.ClearHomeStoryHighlight();

            if (_screenContext != null)
            {
                Agent.RemoveAIAppContext(_screenContext);

                // Left in place, the next call registers against a context that has left the
                // manager, which just logs an error per update.
                _screenContext = null;
            }
        }

        // -- What the home screen has to say, read off the panels rather than the widgets --

        /// <summary>
        /// Builds the report of how the user is getting on, from the round's stories and the
        /// panels' own contributions.
        /// </summary>
        public string BuildProgressReport(string topic)
        {
            if (_director == null || _stageDock == null)
                return null;

            // Stories first, then each panel adds its own lines for the topic asked about.
            var gathering = new HomeProgressGathering(HomeProgressReport.ParseTopic(topic));

            if (gathering.Wants(HomeProgressReport.Topic.Stories))
            {
                foreach (var story in _director.Round.Stories)
                {
                    if (story != null)
                        gathering.Stories.Add(new HomeProgressReport.StoryLine(
                            HomeRouteNames.LabelFor(new HomeRoute(story.Route.Panel, HomeSubPageId.None)),
                            PanelStoryText.Format(story), story.IsNews));
                }
            }

            foreach (var view in _stageDock.Views)
            {
                if (view == null)
                    continue;

                try
                {
                    view.Contribute(gathering);
                }
                catch (Exception ex)
                {
                    // One panel going wrong leaves its own lines absent rather than nothing
                    // at all being returned to the assistant.
                    Debug.LogException(ex, view);
                }
            }

            return gathering.Compose();
        }

        /// <summary>
        /// The description of one day, read off the activity panel, together with the movements
        /// done that day.
        /// </summary>
        public string BuildDayReport(DateTime day)
        {
            if (_stageDock == null)
                return null;

            if (_stageDock.ViewFor(HomePanelId.Activity) is not ActivityStageView activity)
                return null;

            return HomeProgressReport.WrapAs("one day",
                new[] { HomeProgressReport.Day(activity.BuildDayLine(day, AnyBadgeView()?.MovementsOn(day))) });
        }

        /// <summary>
        /// The description of one month, read off the activity panel.
        /// </summary>
        public string BuildMonthReport(DateTime month)
        {
            if (_stageDock == null)
                return null;

            if (_stageDock.ViewFor(HomePanelId.Activity) is not ActivityStageView activity)
                return null;

            return HomeProgressReport.WrapAs("one month",
                new[] { HomeProgressReport.OneMonth(activity.BuildMonthLine(month)) });
        }

        /// <summary>
        /// Resolves a movement the user named out loud to its report, together with the badge
        /// category and metric it belongs to.
        ///
        /// A name that matches no movement reports back as unrecognised, listing the names that
        /// are known, rather than defaulting to one.
        /// </summary>
        public MovementLookup LookUpMovement(string spoken)
        {
            var view = AnyBadgeView();

            // With no badge view the report is null and the lookup is unrecognised, so
            // ShowMovement returns false for it.
            if (view == null)
                return new MovementLookup(null, Badges.BadgeCategory.None, MetricID.None);

            var movement = view.ResolveMovement(spoken);

            if (movement == null)
            {
                var named = view.MovementNames();

                return new MovementLookup(
                    HomeProgressReport.WrapAs("one movement",
                        new[] { HomeProgressReport.MovementNotRecognised(named) }),
                    Badges.BadgeCategory.None, MetricID.None);
            }

            return new MovementLookup(
                HomeProgressReport.WrapAs("one movement",
                    new[] { HomeProgressReport.OneMovement(view.BuildMovementLine(movement)) }),
                movement.Category, movement.MetricID);
        }

        /// <summary>
        /// Brings up a movement that <see cref="LookUpMovement"/> recognised, over the year, on
        /// the badge view of its category.
        /// </summary>
        public bool ShowMovement(MovementLookup lookup)
        {
            if (!lookup.Recognised || _stageDock == null)
                return false;

            // Only the first badge view whose category matches is asked; a false from it is
            // returned without trying any later view.
            foreach (var view in _stageDock.Views)
            {
                if (view is not BadgeStageView badges || badges.Category != lookup.Category)
                    continue;

                return badges.ShowMovementOverTheYear(lookup.Movement);
            }

            return false;
        }

        /// <summary>
        /// The first badge view in the dock's order, used where any badge view will do, such as
        /// resolving a spoken name.
        /// </summary>
        private BadgeStageView AnyBadgeView()
        {
            if (_stageDock == null)
                return null;

            foreach (var view in _stageDock.Views)
            {
                if (view is BadgeStageView badges)
                    return badges;
            }

            return null;
        }

        /// <summary>
        /// What a movement lookup came back with: the report, and where the movement lives.
        /// </summary>
        public readonly struct MovementLookup
        {
            /// <summary>The report for the assistant.</summary>
            public string Report { get; }

            public Badges.BadgeCategory Category { get; }

            public MetricID Movement { get; }

            public MovementLookup(string report, Badges.BadgeCategory category, MetricID movement)
            {
                Report   = report;
                Category = category;
                Movement = movement;
            }

            /// <summary>
            /// Both parts must be set; an unrecognised name carries a report but None for both, so
            /// it is never shown.
            /// </summary>
            public bool Recognised => Category != Badges.BadgeCategory.None && Movement != MetricID.None;
        }

        /// <summary>
        /// Brings the activity panel up on one day, either directly or at the day's month on the
        /// calendar.
        /// </summary>
        public bool ShowDay(DateTime day)
        {
            // The destination is worked out against today's local date, so the same day can open
            // differently depending on when it is asked.
            var destination = HomeProgressReport.DayDestination(day, TimeProvider.LocalNow.Date);

            // A day the activity panel shows directly is opened there.
            if (destination == "activity")
                return Open(destination);

            // Any other day is opened at its month on the calendar.
            return ShowMonth(day);
        }

        /// <summary>
        /// Brings the activity calendar up on one month.
        /// </summary>
        public bool ShowMonth(DateTime month)
        {
            // The calendar route is opened first; the month is asked for only once navigation
            // succeeded and the activity view exists.
            if (!Open("activity_calendar") || _stageDock.ViewFor(HomePanelId.Activity) is not ActivityStageView activity)
                return false;

            return activity.TryShowMonthOf(month);
        }

        private bool Open(string destination)
        {
            return _root != null && _stageDock != null && HomeRouteNames.TryParse(destination, out var route)
                && _root.Navigate(route);
        }

        void Update()
        {
            if (Agent == null)
                return;

            var route = _root.CurrentRoute;

            // The context is updated only when the route changes, not every frame; HandleRound
            // calls Describe directly to push a fresh description on the same route.
            if (_hasReported && route == _reported)
                return;

            Describe(route);
        }

        // -- Stories --

        private IEnumerator GiveUpEventually()
        {
            // Real time, so a paused or slowed time scale does not stretch the wait.
            yield return new WaitForSecondsRealtime(_storyWaitSeconds);

            // Reaching this means a round that was meant to answer never did.
            Debug.LogWarning($"[HomeScreenAIContext] No story round after {_storyWaitSeconds}s - " +
                             "speaking without one.");
            ReleaseTheHold(null);
            SpeakAboutTheLastActivity();
        }

        private void StopBackstop()
        {
            if (_backstop == null)
                return;

            StopCoroutine(_backstop);
            _backstop = null;
        }

        private void HandleRound(HomeStoryRoundResult round)
        {
            if (Agent == null)
                return;

            // Recorded first, so OnEnable after a later disable does not handle this same round
            // again.
            _reportedRound = _director.RoundsFinished;

            // Released before the greeting is asked for, so that what it reads is the round's
            // winner rather than a highlight left behind by the last round.
            ReleaseTheHold(round.Winner);

            Describe(_root.CurrentRoute);

            // Comes after the highlight is set and the route described, so the message is
            // generated with both in place.
            SpeakAboutTheLastActivity();
        }

        /// <summary>
        /// Lets the opening line through, with the winning story's brief as its highlight, or
        /// with none when there is no winner.
        /// </summary>
        private void ReleaseTheHold(IPanelStory winner)
        {
            // Stopped here so whichever of the round or the backstop releases first, the other
            // cannot release a second time.
            StopBackstop();

            // An empty string stands for no highlight.
            Agent.SetHomeStoryHighlight(winner == null
                ? string.Empty
                : HomeStoryBrief.Build(PanelStoryText.Format(winner), winner.Route, winner.IsNews, SubjectOf(winner.Route.Panel),
                    AssistantFactOf(winner)));
        }

        /// <summary>
        /// The fact for the assistant that a story carries, which <see cref="HomeStoryBrief"/>
        /// cannot read because the story types do not share a type that carries it.
        /// </summary>
        private static string AssistantFactOf(IPanelStory story) => story switch
        {
            ActivityTileStory activity => activity.AssistantFact,
            BadgeTileStory badge => badge.AssistantFact,
            _ => null
        };

        /// <summary>
        /// Which subject a panel's story is about, read off the panel's tile. Null for a panel
        /// with no tile.
        /// </summary>
        private string SubjectOf(HomePanelId panel)
        {
            foreach (var tileView in _director.TileViews)
            {
                if (tileView != null && tileView.Panel == panel)
                    return tileView.Subject;
            }

            return null;
        }

        /// <summary>
        /// Speaks about the activity that set off this visit, if there is one owing.
        /// </summary>
        private void SpeakAboutTheLastActivity()
        {
            // Asked each time, so a visit with no activity behind it says nothing extra here.
            if (Agent.HasPendingPostActivityMessage())
                Agent.GeneratePostActivityMessage();
        }

        /// <summary>
        /// Tags the route context with where the user is right now, followed by the shown
        /// panel's own description of that page.
        /// </summary>
        private void Describe(HomeRoute route)
        {
            // Null while there is no agent or after OnDisable; describing then would target a
            // context the manager no longer has.
            if (_screenContext == null)
                return;

            var tag        = HomeRouteNames.TagFor(route);
            var view       = _stageDock.ViewFor(route.Panel);
            // A view that is missing or returns empty adds nothing, and the tag is sent alone.
            var descriptor = view == null ? string.Empty : view.Describe(route.Page);

            Agent.UpdateAIAppContext(_screenContext, string.IsNullOrEmpty(descriptor) ? tag : tag + " " + descriptor);

            _reported    = route;
            _hasReported = true;
        }
    }
}
