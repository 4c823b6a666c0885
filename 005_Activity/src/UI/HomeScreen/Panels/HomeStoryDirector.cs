using System;
using System.Collections.Generic;
using General;
using TimeProvider = General.TimeProvider;
using UI.Agenda.Loading;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Gathers the home screen's story panels into a round on display and publishes who won.
    /// </summary>
    public class HomeStoryDirector : ValvotixMonoBehaviour
    {
        [Tooltip("The six tile views, filled from the children in Hierarchy order. Order does not decide anything - ties are drawn between equals - but a missing one is a panel that can never take the stage.")]
        [SerializeField]
        private List<HomeScreenTileView> _tileViews = new();

        [SerializeField]
        private HomeScreenRootPanel _root;

        /// <summary>
        /// The winner of the round in <see cref="Round"/>, or <c>null</c> when it decided nothing.
        /// </summary>
        public IPanelStory Winner => Round.Winner;

        /// <summary>
        /// What the last round drew - <see cref="HomeStoryRoundResult.Empty"/> before any round has completed.
        /// </summary>
        public HomeStoryRoundResult Round { get; private set; } = HomeStoryRoundResult.Empty;

        public event Action FirstRoundComplete;

        /// <summary>
        /// Announces every round's result, not just the first.
        /// </summary>
        public event Action<HomeStoryRoundResult> RoundComplete;

        /// <summary>
        /// Whether any round has returned at all - <see cref="Winner"/> alone cannot say this, because "no round yet" and "a round that decided nothing" have the same winner (none).
        /// </summary>
        public bool HasGathered { get; private set; }

        /// <summary>
        /// Whether a round began and has not returned yet.
        /// </summary>
        public bool RoundInFlight { get; private set; }

        /// <summary>
        /// How many rounds have run since this director exists.
        /// </summary>
        public int RoundsFinished { get; private set; }

        /// <summary>
        /// The views the round is handed, in dock order.
        /// </summary>
        public IReadOnlyList<HomeScreenTileView> TileViews => _tileViews;

        private readonly List<IPanelStorySource> _sources = new();

        /// <summary>
        /// Whether the in-flight round is a replay of the last one.
        /// </summary>
        private bool _replaying;

        /// <summary>
        /// Runs the round that gives each tile its words.
        /// </summary>
        public void ChooseTheStage()
        {
            // Nothing decided means nothing displayable, not a winner a previous visit left holding the field.
            Round = HomeStoryRoundResult.Empty;

            RoundInFlight = true;

            // The sources are rebuilt every round, so views added or removed since the last round
            // are picked up.
            _sources.Clear();

            foreach (var view in _tileViews)
            {
                if (view != null)
                {
                    _sources.Add(view);
                }
            }

            // Classified against the previous marks before they are overwritten.
            var stage = HomeStoryMemory.Stage;
            var today = TimeProvider.LocalNow;
            var history = HomeHistoryMark.Of(HomePlayHistory.Results);

            var arrival = stage.Classify(today, history);

            // The classification is done before Begin, because Begin overwrites the day and
            // history it compares against.
            stage.Begin(arrival, today, history);

            // A plain return replays the last winner's story instead of drawing again.
            _replaying = arrival == HomeStoryArrival.Return;

            if (_replaying)
            {
                // A replay hands over a lookup of the last winner, so the same panel leads again
                // rather than being re-drawn.
                HomeStoryRound.Gather(_sources, Decide, true, stage.ReplayWinner);

                return;
            }

            HomeStoryRound.Gather(_sources, Decide, false, null);
        }

        /// <summary>
        /// Takes the round's result, points the stage at the winner and tells the story.
        /// </summary>
        private void Decide(HomeStoryRoundResult round)
        {
            // Round is reassigned here, so Winner now reflects the new result.
            Round = round;
            RoundInFlight = false;

            // The counter rises only once a round reports back, not when it begins.
            RoundsFinished++;

            // Recorded whatever the winner turned out to be, so the next round can replay it.
            HomeStoryMemory.Stage.Decided(Winner);

            if (Winner != null)
            {
                _root.Navigate(Winner.Route);
            }

            RoundComplete?.Invoke(round);

            // A replay re-tells a story already shown, so it plays no arrival.
            if (!_replaying)
            {
                PlayArrivalsWhenVisible();
            }

            if (HasGathered)
            {
                return;
            }

            HasGathered = true;
            FirstRoundComplete?.Invoke();
        }

        /// <summary>
        /// Plays <see cref="PlayArrivals"/> now or, when the loading screen is still up, once it has finished.
        /// </summary>
        private void PlayArrivalsWhenVisible()
        {
            if (LoadingScreenController.Instance == null)
            {
                PlayArrivals();

                return;
            }

            // Removing the handler before adding it keeps a single subscription, so several rounds
            // waiting on the loading screen play arrivals once.
            LoadingScreenController.Finished -= PlayArrivals;
            LoadingScreenController.Finished += PlayArrivals;
        }

        private void PlayArrivals()
        {
            // The handler removes itself first, so a later Finished event does not replay the
            // arrivals.
            LoadingScreenController.Finished -= PlayArrivals;

            foreach (var view in _tileViews)
            {
                if (view != null)
                {
                    view.PlayArrival();
                }
            }

            if (_root != null)
            {
                _root.ShownStage?.PlayArrival();
            }
        }

        // Unsubscribed so a disabled director is not called back when the loading screen finishes.
        private void OnDisable()
        {
            LoadingScreenController.Finished -= PlayArrivals;
        }
    }
}
