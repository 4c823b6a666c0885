using System;
using System.Collections.Generic;

namespace Activity.Pickleball.Leaderboard.Model
{
    // --- CompetitionPlay.cs ---

    /// <summary>
    /// One session = one participant in a single sitting at one leaderboard
    /// competition. This is the leaderboard's own record (distinct from the
    /// level-completion logs), so a competition can be differently mechanized —
    /// e.g. a different volley definition — without changing the level logs.
    ///
    /// Several plays ("games") are bundled under a session id; the best score
    /// across all plays counts. Plays are kept as first-class records for replay
    /// and for future "a play at a time" reconciliation / merging.
    /// </summary>
    [Serializable]
    public class CompetitionPlay
    {
        public string PlaySessionId;   // groups plays under one session; joins to the level-log ids
        public int CompetitionId;

        public string ParticipantId;   // the signed-up person this performance counts for (set server-side)

        public DateTime StartUtc;
        public DateTime EndUtc;        // when the timer ended
        public int ChallengeLevel;
        public bool WasSeated;

        // Score is owned and recomputed by the backend (ScoreVersion 0 = not yet
        // scored under the current rules, so a freshly-player-entered session reads
        // ~0). Future: a client play recording may send a tentative Score; the
        // authoritative value is always the server's recomputation.
        public bool IsActive = true;      // active (in play)
        public int ScoreVersion;
        public int Score;

        public int SuccessfulVolleys;  // backend derives from METS / game events post-migration
        public int BestVolleyStreak;
        public float AvgHitDifficulty;

        public bool EndedEarly;        // user-reported; counts normally — can downgrade an entry to Partial

        public string OwnerUserId;     // null when recorded with no user signed in

        /// <summary>
        /// A copy with both timestamps shifted by offset. The debug clock-skew
        /// option uses this on the local play cache so, after the server
        /// re-stamps everything with its (skewed) clock, the offset re-applied on
        /// fetch cancels out and remaining times stay on the player's clock.
        /// </summary>
        public CompetitionPlay ShiftedBy(TimeSpan offset)
        {
            // MemberwiseClone is shallow, but every field here is a value type or an immutable
            // string, so changing the clone's times leaves the original untouched.
            var clone = (CompetitionPlay)MemberwiseClone();
            // The duration is kept. With an offset of +5 minutes, a play from 10:00 to 10:03
            // becomes 10:05 to 10:08.
            clone.StartUtc += offset;
            clone.EndUtc += offset;
            return clone;
        }
    }

    // --- CompetitionSnapshot ---

    /// <summary>
    /// A point-in-time view of one competition: the competition summary,
    /// its participants, and its plays. Snapshot-oriented on purpose —
    /// we rebuild this whole structure rather than patching individual fields,
    /// so consumers treat it as immutable data.
    /// </summary>
    [Serializable]
    public class CompetitionSnapshot
    {
        public DateTime AsOfUtc;
        public Competition Competition;
        /// <summary>
        /// Both lists start empty rather than null, so a snapshot built in code can be iterated
        /// before anything is added.
        /// </summary>
        public List<CompetitionParticipant> Participants = new List<CompetitionParticipant>();
        public List<CompetitionPlay> Plays = new List<CompetitionPlay>();
    }
}
