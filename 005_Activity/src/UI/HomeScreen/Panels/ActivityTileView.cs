using System;
using System.Collections.Generic;
using General;
using TimeProvider = General.TimeProvider;
using General.Badges;
using General.PlayHistory;
using UnityEngine;
using Globals = General.Globals;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The tile that keeps score of the games - a week of small dots filled in on the days
    /// something was played, and a sentence about it read from the play history and the streaks.
    /// 
    /// What it says comes from ActivityTileStoryTeller, memorised in HomeStoryMemory:
    /// 
    ///   - Refresh tells a new story and may spend news.
    ///   - CurrentStory is the story currently told.
    ///   - Replay shows the memorised story again; only when there is none is one told,
    ///     without spending news.
    /// 
    /// The week is drawn on every read and when new play data arrives.
    /// 
    /// Each day dot is a WeekDayDotView; the tile fills them in list order from
    /// WeekActivity's days.
    /// </summary>
    public class ActivityTileView : HomeScreenTileView
    {
        /// <summary>
        /// The week, as WeekDayDotViews, filled in list order from WeekActivity.Days.
        /// Fewer dots than days is allowed - only the dots there are get filled.
        /// </summary>
        [Header("The week")]
        [Tooltip("The seven dots, filled from the children in Hierarchy order - Monday " +
                 "first, the order WeekActivity returns its days in. Reordering them in " +
                 "the Hierarchy is what reorders the week.")]
        [SerializeField] private List<WeekDayDotView> _days = new List<WeekDayDotView>();

        [Tooltip("A day with something on it.")]
        [SerializeField] private Color _playedColor = new Color(0f, 1f / 255f, 86f / 255f);

        [Tooltip("A day with nothing on it, and a day still to come - the tile makes no " +
                 "claim about a day that has not happened.")]
        [SerializeField] private Color _unplayedColor = new Color(214f / 255f, 226f / 255f, 239f / 255f);

        [SerializeField] private HomeScreenTile _tile;

        private static ActivityTileStoryTeller StoryTeller => HomeStoryMemory.Activity;

        public override HomePanelId Panel => HomePanelId.Activity;

        public override IPanelStory CurrentStory => StoryTeller.CurrentStory;

        private void OnEnable()
        {
            // The singleton may be null here; when it is, no play-data handler is attached, and
            // OnDisable's null check makes the matching removal a no-op.
            PlayHistoryManager history = Globals.Singleton<PlayHistoryManager>.Instance;

            if (history != null)
            {
                history.OnNewData += HandleNewData;
            }

            // Subscribed on enable and removed on disable, so a disabled tile never rewrites its
            // text on a language change.
            I2.Loc.LocalizationManager.OnLocalizeEvent += Relocalize;
        }

        private void OnDisable()
        {
            PlayHistoryManager history = Globals.Singleton<PlayHistoryManager>.Instance;

            if (history != null)
            {
                history.OnNewData -= HandleNewData;
            }

            I2.Loc.LocalizationManager.OnLocalizeEvent -= Relocalize;

            // Drops this visit's drawn state, so the next enable starts as a fresh visit.
            ForgetVisit();
        }

        public override void Refresh(System.Action<IPanelStory> told) => Read(spendNews: true, told);

        public override void Replay(System.Action<IPanelStory> told)
        {
            // Only a memorised story with play history present is replayed; otherwise Read tells
            // one without spending news.
            if (StoryTeller.HasCurrent && Globals.Singleton<PlayHistoryManager>.Instance != null)
            {
                // The week is drawn from fresh results even on replay, so the dots can move while
                // the sentence stays the memorised one.
                DrawWeek(WeekActivity.Current(PlayDays.FromResults(HomePlayHistory.Results)));
                Apply(StoryTeller.Current);
                told?.Invoke(StoryTeller.Current);
                return;
            }

            Read(spendNews: false, told);
        }

        /// <summary>
        /// Draw the week, then tell its story.
        /// spendNews is true only on Refresh; OnNewData reads without spending.
        /// </summary>
        private void Read(bool spendNews, System.Action<IPanelStory> told)
        {
            // Without play history there is nothing to tell; told still gets null, so a caller
            // waiting on it is never left hanging.
            if (Globals.Singleton<PlayHistoryManager>.Instance == null)
            {
                told?.Invoke(null);
                return;
            }

            // Days, week and streaks all come from this one PlayDays, so the dots and the sentence
            // describe the same results.
            PlayDays days = PlayDays.FromResults(HomePlayHistory.Results);
            WeekActivity week = WeekActivity.Current(days);
            DrawWeek(week);

            // One read of the clock for moments, streaks and story, so all three agree on which
            // day today is.
            DateTime now = TimeProvider.LocalNow;

            // What the Stage knows decides how the tile speaks of today.
            bool afterActivity = HomeStoryMemory.Stage.Arrival == HomeStoryArrival.AfterActivity;
            ActivityMoments moments = ActivityMoments.After(HomePlayHistory.Results, now, afterActivity);
            ActivityTileStory story = StoryTeller.Tell(week, PlayStreaks.AsOf(now, days), days,
                                                       now, spendNews, moments);
            Apply(story);
            told?.Invoke(story);
        }

        /// <summary>
        /// New play data redraws and retells, but never spends news; only Refresh does.
        /// </summary>
        private void HandleNewData() => Read(spendNews: false, null);

        private void DrawWeek(WeekActivity week)
        {
            // Bounded by both lists: with five dots and seven days only the first five are filled,
            // and with more dots than days the extra dots keep what they showed before.
            for (int d = 0; d < _days.Count && d < week.Days.Count; d++)
            {
                WeekDayDotView view = _days[d];

                if (view != null)
                {
                    view.Set(week.Days[d], _playedColor, _unplayedColor);
                }
            }
        }

        /// <summary>Shows the memorised story again in the new language, or reads one if there is none.</summary>
        private void Relocalize()
        {
            if (StoryTeller.HasCurrent)
            {
                // The memorised story is re-applied so the new language never tells a new story or
                // spends news.
                Apply(StoryTeller.Current);
            }
            else
            {
                Read(spendNews: false, null);
            }
        }

        private void Apply(ActivityTileStory story)
        {
            // Marks the tile drawn before the text is set, for every story shown, told or
            // replayed.
            MarkDrawn();
            _tile.SetStory(PanelStoryText.Format(story), story.Progress, story.IsNews);
        }

    }
}
