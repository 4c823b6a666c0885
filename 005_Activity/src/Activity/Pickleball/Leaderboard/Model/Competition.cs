using System;
using System.Collections.Generic;

namespace Activity.Pickleball.Leaderboard.Model
{
    /// <summary>
    /// The meet as the booth needs it. Plays can only be recorded between StartUtc and EndUtc.
    /// </summary>
    [Serializable]
    public class Competition
    {
        public int CompetitionId;
        public string Name;

        public DateTime StartUtc;
        public DateTime EndUtc;

        public int PlayDurationSeconds;
        public string PublicUrl;
        public string PublicUrlQrPngBase64;

        /// <summary>The starts of the daily rankings, in UTC.</summary>
        public List<DateTime> DayStartsUtc = new List<DateTime>();

        public TimeSpan PlayDuration => TimeSpan.FromSeconds(PlayDurationSeconds);

        /// <summary>
        /// Start inclusive, end exclusive: a play exactly at EndUtc is outside.
        /// </summary>
        public bool IsOpenAt(DateTime utc) => utc >= StartUtc && utc < EndUtc;

        /*
         * The most recent day start at or before the given time, or StartUtc when there is none.
         * Found by scanning rather than read off the last element, so a list left unsorted still gives the right answer.
         */
        public DateTime DayStartFor(DateTime utc)
        {
            DateTime? latest = null;
            foreach (var start in DayStartsUtc)
            {
                // Starts after the given time are ignored, so a list holding future days still
                // works.
                if (start <= utc && (latest == null || start > latest.Value))
                    latest = start;
            }

            return latest ?? StartUtc;
        }
    }
}
