using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The home panel's progress gathering - the lines the loading pass adds, composed into the
    /// pane's text for one <see cref="Topic"/>.
    /// </summary>
    public class HomeProgressGathering
    {
        /// <summary>The story lines.</summary>
        public List<HomeProgressReport.StoryLine> Stories { get; } = new List<HomeProgressReport.StoryLine>();

        /// <summary>Each played activity's line.</summary>
        public List<HomeProgressReport.ActivityLine> Played { get; } = new List<HomeProgressReport.ActivityLine>();

        /// <summary>Each filing category's line.</summary>
        public List<HomeProgressReport.CategoryLine> Categories { get; } = new List<HomeProgressReport.CategoryLine>();

        /// <summary>Each month with activity.</summary>
        public List<HomeProgressReport.MonthLine> Months { get; } = new List<HomeProgressReport.MonthLine>();

        /// <summary>
        /// The topic is fixed at construction; which parts the loading pass fills depends on it
        /// through Wants.
        /// </summary>
        public HomeProgressGathering(HomeProgressReport.Topic topic)
        {
            Topic = topic;
        }

        /// <summary>What was asked about.</summary>
        public HomeProgressReport.Topic Topic { get; }

        /// <summary>Whether this subject's figures were asked for.</summary>
        public bool Wants(HomeProgressReport.Topic subject) => Topic == HomeProgressReport.Topic.All || Topic == subject;

        /// <summary>This week against the last.</summary>
        public HomeProgressReport.WeekLines Week { get; set; }

        /// <summary>All time, as minutes and sessions.</summary>
        public HomeProgressReport.MinuteLines Minutes { get; set; }

        /// <summary>A running streak, in days.</summary>
        public int RunningDays { get; set; }

        /// <summary>The best count of days.</summary>
        public int BestDays { get; set; }

        /// <summary>Whether there is anything to report on the activity lines at all.</summary>
        public bool HasActivity { get; set; }

        /// <summary>Where the climb earns up to.</summary>
        public MountainStageDescription.Card Climb { get; set; }

        /// <summary>How many camps are behind.</summary>
        public int CompletedPeaks { get; set; }

        /// <summary>The composition - the pane's whole text.</summary>
        public string Compose()
        {
            return HomeProgressReport.Wrap(
                Topic,
                HomeProgressReport.Stories(Stories),
                HasActivity ? HomeProgressReport.Activity(Week, Minutes, RunningDays, BestDays, Played) : string.Empty,
                HomeProgressReport.Badges(Categories),
                HomeProgressReport.Mountain(Climb, CompletedPeaks),
                HomeProgressReport.Calendar(Months));
        }
    }
}
