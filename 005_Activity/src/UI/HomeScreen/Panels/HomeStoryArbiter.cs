using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Chooses the winner of a round - the one panel whose story takes the home stage this visit.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A panel counts only when it has a story to earn the stage with (<see cref="IPanelStory.Score"/> positive). What wins is the <i>highest score</i> among those.
    /// </para>
    /// <para>
    /// <b>Ties.</b> Drawn between the tied stories by equal chance - at most one winner per round, in every case.
    /// </para>
    /// </remarks>
    public static class HomeStoryArbiter
    {
        /// <summary>
        /// Picks one of the stories carrying the strongest score, or <c>null</c> when none of them has a story to earn the stage with.
        /// </summary>
        /// <param name="stories">One story per source, in any order. A <c>null</c> entry is skipped.</param>
        /// <param name="pick">
        /// How a tie is broken: given how many stories share the best score, return the index of the one that wins, in <c>[0, count)</c>. <c>null</c> means <see cref="HomeStoryRandom.Pick"/>.
        /// </param>
        public static IPanelStory Choose(IReadOnlyList<IPanelStory> stories, System.Func<int, int> pick = null)
        {
            if (stories is null)
            {
                return null;
            }

            var tied = new List<IPanelStory>();
            // Zero is the starting best and only positive scores pass, so the first counted story
            // always sets it.
            var best = 0;

            foreach (var story in stories)
            {
                if (story is null || story.Score <= 0)
                {
                    continue;
                }

                // Scores equal to the best fall through and join the tie.
                if (story.Score < best)
                {
                    continue;
                }

                if (story.Score > best)
                {
                    tied.Clear();
                    best = story.Score;
                }

                tied.Add(story);
            }

            if (tied.Count == 0)
            {
                return null;
            }

            // Ordered before the draw is taken, so the pick does not depend on the order sources were collected in.
            tied.Sort((left, right) => left.Route.Panel.CompareTo(right.Route.Panel));

            return tied[Pick(pick, tied.Count)];
        }

        /// <summary>
        /// The draw among tied winners, clamped into range.
        /// </summary>
        private static int Pick(System.Func<int, int> pick, int count)
        {
            // A lone winner needs no draw, so the pick is not called.
            if (count <= 1)
            {
                return 0;
            }

            var chosen = pick is not null ? pick(count) : HomeStoryRandom.Pick(count);

            // A pick outside the range is clamped; for three tied stories, a 5 becomes 2 and a -1
            // becomes 0.
            return System.Math.Clamp(chosen, 0, count - 1);
        }
    }
}
