using System;
using System.Collections.Generic;
using Jaltador.Serializable;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// A fingerprint of the play history - how many results it holds and the id of the first - so a round can tell whether anything was added since the last one.
    /// </summary>
    public readonly struct HomeHistoryMark : IEquatable<HomeHistoryMark>
    {
        public int Count { get; }

        public string NewestId { get; }

        public HomeHistoryMark(int count, string newestId)
        {
            Count = count;
            NewestId = newestId;
        }

        /// <summary>
        /// Null and empty histories give the same mark, so they compare equal.
        /// </summary>
        public static HomeHistoryMark Of(IReadOnlyList<HomeResult> results)
        {
            if (results == null || results.Count == 0)
            {
                return new HomeHistoryMark(0, null);
            }

            // The id comes from index 0, so the mark relies on the list keeping its newest result
            // first. The same count with a new head counts as a change.
            return new HomeHistoryMark(results.Count, results[0]?.Id);
        }

        public bool Equals(HomeHistoryMark other) =>
            Count == other.Count && NewestId == other.NewestId;

        public override bool Equals(object obj) =>
            obj is HomeHistoryMark other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Count, NewestId);
    }
}
