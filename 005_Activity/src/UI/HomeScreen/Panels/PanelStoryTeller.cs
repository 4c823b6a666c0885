using System.Collections.Generic;
using Jaltador;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Chooses which of a panel's stories is told, and remembers what was told.
    ///
    /// <para>An <b>instance</b> held by the panel rather than a singleton, so each panel keeps its
    /// own count of how often something has been said.</para>
    /// </summary>
    /// <remarks>
    /// <para>Once chosen, a story stays current until another is told, so a refresh redraws the
    /// same story rather than telling a different one.</para>
    /// </remarks>
    public abstract class PanelStoryTeller<TStory> where TStory : IPanelStory
    {
        /// <summary>
        /// The score from which a candidate is ranked as a standard story; candidates scoring below
        /// it are only told when no standard one is there (see <see cref="Choose"/>).
        /// </summary>
        public const int LastResort = 10;

        public abstract HomePanelId Panel { get; }

        /// <summary>
        /// Whether a story has been told yet.
        /// </summary>
        public bool HasCurrent { get; private set; }

        /// <summary>The story told last.</summary>
        public TStory Current { get; private set; }

        /// <summary>
        /// <see cref="Current"/> as an <see cref="IPanelStory"/>, or <c>null</c> before anything
        /// has been told.
        /// </summary>
        public IPanelStory CurrentStory => HasCurrent ? Current : null;

        /// <summary>The story spent before the last one spent.</summary>
        public TStory Previous { get; private set; }
        public bool HasPrevious { get; private set; }

        /// <summary>
        /// How many times each story has been told, by its term key.
        /// </summary>
        readonly Dictionary<string, int> _tellings = new Dictionary<string, int>();

        /// <summary>
        /// How many times the story under <paramref name="termKey"/> has been told - 0 for one never
        /// told, or for no key at all.
        /// </summary>
        public int TimesTold(string termKey) =>
            termKey != null && _tellings.TryGetValue(termKey, out int n) ? n : 0;

        /// <summary>
        /// Picks the story to tell from <paramref name="candidates"/>.
        ///
        /// <para>Among candidates scoring at least <see cref="LastResort"/>, the one told least
        /// wins - news counting as never told - with ties going to the higher score, then to the
        /// earlier in the list. Only when none reaches <see cref="LastResort"/> does the
        /// highest-scoring of the rest win. Candidates scoring nothing are never chosen.</para>
        /// </summary>
        protected TStory Choose(IReadOnlyList<TStory> candidates)
        {
            TStory atStandard = default;
            bool foundStandard = false;
            int atTimesTold = 0;
            TStory atLastResort = default;
            bool foundLastResort = false;

            if (candidates == null)
                return atStandard;

            foreach (TStory story in candidates)
            {
                // A null or non-positive score is never picked, not even as a last resort.
                if (story == null || story.Score <= 0)
                    continue;

                if (story.Score < LastResort)
                {
                    // Among last resorts, a tie keeps the earlier one, since only a strictly
                    // higher score replaces it.
                    if (!foundLastResort || story.Score > atLastResort.Score)
                    {
                        atLastResort = story;
                        foundLastResort = true;
                    }

                    continue;
                }

                // News always counts as never told, so it wins over any standard story already
                // told once.
                int timesTold = story.IsNews ? 0 : TimesTold(story.TermKey);
                if (!foundStandard || timesTold <= atTimesTold)
                {
                    // On an equal count a later story wins only by a strictly higher score; a
                    // count that is lower always wins.
                    if (!foundStandard || timesTold != atTimesTold || story.Score > atStandard.Score)
                    {
                        atStandard = story;
                        atTimesTold = timesTold;
                        foundStandard = true;
                    }
                }
            }

            // With no candidates the default of TStory comes back, null for a reference type.
            return foundStandard ? atStandard : atLastResort;
        }

        /// <summary>
        /// Makes <paramref name="story"/> the current story and returns it.
        ///
        /// <para>With <paramref name="spent"/> it also counts as told, and the story spent before it
        /// becomes <see cref="Previous"/>; without, the current story switches and nothing is
        /// counted.</para>
        /// </summary>
        protected TStory Told(TStory story, bool spent = true)
        {
            if (spent)
            {
                // A null story or null key is not counted, but it still becomes current and the
                // latest spent.
                string termKey = story?.TermKey;
                if (termKey != null)
                {
                    _tellings.TryGetValue(termKey, out int n);
                    _tellings[termKey] = n + 1;
                }

                // Previous is the story spent before this one, not whatever was current, since
                // unspent stories never move it.
                Previous = _lastArrival;
                HasPrevious = _hasArrived;

                _lastArrival = story;
                _hasArrived = true;
            }

            Current = story;
            HasCurrent = true;
            return story;
        }

        TStory _lastArrival;
        bool _hasArrived;
    }
}
