using System;
using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// Asks every panel at the dock what it has to say, and decides which one takes the stage.
  /// </summary>
  public static class HomeStoryRound
  {
    /// <summary>
    /// Gathers every source's answer and picks the one that wins the stage.
    ///
    /// <para>
    /// <paramref name="choose"/> chooses <i>who wins</i>, nothing else. The order in which the
    /// sources answer is not something the director chose, so the round waits for all of them.
    /// </para>
    /// </summary>
    /// <param name="choose">
    /// The sources' answers in dock order, <i>without</i> the ones that said nothing, in. Defaults
    /// to <see cref="HomeStoryArbiter.Choose(System.Collections.Generic.IReadOnlyList&lt;IPanelStory&gt;,System.Random)"/>;
    /// a test passes its own, or swaps the dice a production one rolls with
    /// <see cref="HomeStoryRandom.PickForTests"/>.
    /// </param>
    public static void Gather(
      IReadOnlyList<IPanelStorySource> sources,
      Action<HomeStoryRoundResult> decided,
      bool replay = false,
      Func<IReadOnlyList<IPanelStory>, IPanelStory> choose = null)
    {
      // With no sources, the callback still fires, once and synchronously, with the empty result.
      if (sources == null || sources.Count == 0)
      {
        decided?.Invoke(HomeStoryRoundResult.Empty);
        return;
      }

      var answers = new IPanelStory[sources.Count];
      var replied = new bool[sources.Count];
      var awaiting = sources.Count;
      var settled = false;

      for (var dock = 0; dock < sources.Count; dock++)
      {
        // Copied into a local so each Reply closure keeps its own slot rather than the final loop
        // value.
        var slot = dock;
        var source = sources[slot];

        void Reply(IPanelStory story)
        {
          // Ignored once decided: a source that answers a second time must not redo the round.
          if (settled || replied[slot]) return;

          replied[slot] = true;
          answers[slot] = story;

          if (story == null) WarnSilent(source, slot);

          // The round resolves inside whichever reply comes last. That may be synchronously within
          // this loop or later, from a callback.
          if (--awaiting > 0) return;

          settled = true;

          // Dock order, with the silent taken out.
          var stories = new List<IPanelStory>(sources.Count);
          foreach (var answer in answers)
            if (answer != null) stories.Add(answer);

          // A null list is never passed. Stories can be empty, and the chooser must then cope with
          // no entries.
          var winner = choose != null ? choose(stories) : HomeStoryArbiter.Choose(stories, null);

          decided?.Invoke(new HomeStoryRoundResult(stories, winner));
        }

        // A null slot counts as a silent answer, so awaiting still reaches zero.
        if (source == null)
          Reply(null);
        else
        {
          try
          {
            if (replay)
              source.Replay(Reply);
            else
              source.Refresh(Reply);
          }
          catch (Exception e)
          {
            // A panel that throws settles as silent, not uncounted: the round must still end up
            // with an answer for every seat.
            UnityEngine.Debug.LogException(e);
            // If the source had already replied before throwing, this second reply is ignored by
            // the replied check.
            Reply(null);
          }
        }
      }
    }

    private static void WarnSilent(IPanelStorySource source, int slot)
    {
      var who = source == null ? $"source in dock slot {slot}" : $"{source.Panel} panel";

      UnityEngine.Debug.LogWarning(
        $"[HomeStory] The {who} answered no story. Its tile stays blank for this visit and it " +
        "cannot take the stage. Every panel is meant to keep one headline that is always true.");
    }
  }
}
