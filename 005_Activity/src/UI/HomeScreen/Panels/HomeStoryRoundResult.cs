using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// One round of talking outside: every panel answered, one story won the head line.
  ///
  /// <para>
  /// Decided in one go rather than one panel as it answers, so the winner is known before any of
  /// them is shown.
  /// </para>
  /// </summary>
  public readonly struct HomeStoryRoundResult
  {
    private readonly IReadOnlyList<IPanelStory> _stories;

    /// <summary>
    /// Every story that was offered, whether or not it won, in dock order.
    ///
    /// <para>
    /// Never <c>null</c>, so every caller can loop without checking.
    /// </para>
    ///
    /// <para>
    /// Anything keyed by panel has to read it through <see cref="For"/>, never by index.
    /// </para>
    /// </summary>
    public IReadOnlyList<IPanelStory> Stories => _stories ?? System.Array.Empty<IPanelStory>();

    /// <summary>The story that sits in front; <c>null</c> when no panel had anything to say.</summary>
    public IPanelStory Winner { get; }

    public HomeStoryRoundResult(IReadOnlyList<IPanelStory> stories, IPanelStory winner)
    {
      // Both this and the Stories getter guard against null; the getter also covers a
      // default-constructed struct, which skips this constructor.
      _stories = stories ?? System.Array.Empty<IPanelStory>();
      Winner = winner;
    }

    public static HomeStoryRoundResult Empty =>
      new HomeStoryRoundResult(System.Array.Empty<IPanelStory>(), null);

    /// <summary>What this round's answer of that panel was - <c>null</c> if it had nothing to say.</summary>
    public IPanelStory For(HomePanelId panel)
    {
      foreach (var story in Stories)
        if (story != null && story.Route.Panel == panel) return story;

      return null;
    }
  }
}
