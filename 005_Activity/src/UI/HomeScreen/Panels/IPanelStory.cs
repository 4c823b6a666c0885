using System;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// How a tile frames a story: as news, as a standing line, as a scheduled reminder or as a celebration.
    /// </summary>
    public enum StoryKind
    {
        Default,
        New,
        Sticky,
        Scheduled,
        Celebration,
    }

    /// <summary>
    /// One sentence a panel can say about itself, with the score a round weighs it by.
    /// </summary>
    public interface IPanelStory
    {
        HomeRoute Route { get; }
        int Score { get; }
        StoryKind Kind { get; }
        bool IsNews { get; }
        float? Progress { get; }
        string TermKey { get; }
        object[] FormatArgs { get; }
    }

    /// <summary>
    /// A panel that answers a story round, once, through the callback it is handed.
    /// </summary>
    public interface IPanelStorySource
    {
        HomePanelId Panel { get; }
        IPanelStory CurrentStory { get; }
        void Refresh(Action<IPanelStory> told);
        void Replay(Action<IPanelStory> told);
    }
}
