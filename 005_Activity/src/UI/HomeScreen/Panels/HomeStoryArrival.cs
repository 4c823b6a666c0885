using System;
using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// What one return to the home screen amounts to.
    /// </summary>
    public enum HomeStoryArrival
    {
        /// <summary>
        /// Nothing arrived.
        /// </summary>
        None,

        /// <summary>
        /// The first round.
        /// </summary>
        First,

        /// <summary>
        /// The play history changed since the last round.
        /// </summary>
        AfterActivity,

        /// <summary>
        /// The screen was opened again the same day with nothing new.
        /// </summary>
        Return,

        /// <summary>
        /// A new day since the last round.
        /// </summary>
        NewDay
    }

    /// <summary>
    /// Remembers what the last round was opened against, so the next one can be classified.
    /// </summary>
    public class HomeStoryStage
    {
        /// <summary>
        /// Whether a round has begun at all.
        /// </summary>
        public bool HasRound { get; private set; }

        /// <summary>
        /// The local calendar day the last round was begun on.
        /// </summary>
        public DateTime Day { get; private set; }

        /// <summary>
        /// The history mark the last round was begun against.
        /// </summary>
        public HomeHistoryMark History { get; private set; }

        /// <summary>
        /// The panel the last round decided on, or <c>null</c> when it decided nothing.
        /// </summary>
        public HomePanelId? Winner { get; private set; }

        /// <summary>
        /// How the current round counts as an arrival.
        /// </summary>
        public HomeStoryArrival Arrival { get; private set; }

        /// <summary>
        /// Decides what an opening of the screen amounts to, against what the last round knew.
        /// </summary>
        /// <remarks>
        /// A changed history is checked before a changed day; <see cref="HomeStoryArrival.Return"/> is what is left.
        /// </remarks>
        public HomeStoryArrival Classify(DateTime today, HomeHistoryMark history)
        {
            if (!HasRound)
            {
                return HomeStoryArrival.First;
            }

            // New activity outranks a day change, so a first play on a new day reads as
            // AfterActivity.
            if (!history.Equals(History))
            {
                return HomeStoryArrival.AfterActivity;
            }

            // Only the day itself is stored, so any time later on the same date still counts as
            // the same day.
            if (today.Date != Day)
            {
                return HomeStoryArrival.NewDay;
            }

            return HomeStoryArrival.Return;
        }

        /// <summary>
        /// Records the arrival and, unless it is <see cref="HomeStoryArrival.None"/>, the day and history the round was opened against.
        /// </summary>
        public void Begin(HomeStoryArrival arrival, DateTime today, HomeHistoryMark history)
        {
            Arrival = arrival;

            // A None arrival leaves the previous marks in place, so the next opening is still
            // compared against the last real round.
            if (arrival == HomeStoryArrival.None)
            {
                return;
            }

            HasRound = true;
            Day = today.Date;
            History = history;
        }

        /// <summary>
        /// Records the panel the round decided on.
        /// </summary>
        public void Decided(IPanelStory winner)
        {
            // A None arrival keeps the old winner, so a later replay can still find it.
            if (Arrival == HomeStoryArrival.None)
            {
                return;
            }

            Winner = winner?.Route.Panel;
        }

        /// <summary>
        /// The story of the last winner's panel among <paramref name="stories"/>, for a round that replays rather than re-arbitrates - or <c>null</c> when there is none with a story to tell.
        /// </summary>
        public IPanelStory ReplayWinner(IReadOnlyList<IPanelStory> stories)
        {
            if (Winner == null || stories == null)
            {
                return null;
            }

            foreach (var story in stories)
            {
                // The first story matching the winner's panel is returned; a winner with no
                // positive score now gives no replay.
                if (story != null && story.Score > 0 && story.Route.Panel == Winner.Value)
                {
                    return story;
                }
            }

            return null;
        }
    }
}
