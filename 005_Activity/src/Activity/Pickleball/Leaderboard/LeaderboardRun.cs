/*
 * Holds session-wide leaderboard state for the pickleball activity: the competition store, the
 * selected participant and the last finished play. EndPlay turns a scorer's totals into a
 * CompetitionPlay. It adds the play to the store and asks LeaderboardSync to refresh only when a
 * participant is selected and at least one volley succeeded.
 */
using System;
using Activity.Pickleball.Leaderboard.Model;
using UnityEngine;

namespace Activity.Pickleball.Leaderboard
{
   public static class LeaderboardRun
   {
      public static ICompetitionStore Store
      {
         // Created lazily on first read when nothing was assigned through the internal setter.
         get => _store ?? (_store = new LocalCompetitionStore(null, null));
         internal set => _store = value;
      }
      private static ICompetitionStore _store;

      public static TimeSpan DefaultPlayDuration => TimeSpan.FromMinutes(5);

      public static Competition Competition => Store.Competition;

      /// <summary>
      /// The store must report play open, and a staff member must also be signed in.
      /// </summary>
      public static bool IsOpenForPlay => Store.IsPlayOpen && LeaderboardSync.IsStaffSignedIn();

      public static CompetitionParticipant Participant { get; set; }
      public static int LaunchedCompetitionId { get; set; }
      public static bool HasParticipant => Participant != null;
      public static CompetitionPlay PendingResult { get; set; }

      public static CompetitionPlay EndPlay(LeaderboardScorer scorer,
                                            DateTime startUtc,
                                            int challengeLevel,
                                            bool wasSeated,
                                            bool endedEarly)
      {
         // CompetitionId prefers a nonzero LaunchedCompetitionId, then the store's competition id,
         // then 0; launched 0 with competition 7 gives 7. An unset startUtc falls back to now,
         // giving a zero-length play.
         var play = new CompetitionPlay
         {
            PlaySessionId = Guid.NewGuid().ToString("N"),
            CompetitionId = LaunchedCompetitionId != 0 ? LaunchedCompetitionId : Competition?.CompetitionId ?? 0,
            ParticipantId = Participant?.ParticipantId,
            StartUtc = startUtc == default(DateTime) ? DateTime.UtcNow : startUtc,
            EndUtc = DateTime.UtcNow,
            ChallengeLevel = challengeLevel,
            WasSeated = wasSeated,
            EndedEarly = endedEarly,
            OwnerUserId = LeaderboardSync.SignedInUserId()
         };

         play.SuccessfulVolleys = scorer.SuccessfulVolleys;
         play.BestVolleyStreak = scorer.BestVolleyStreak;
         play.ScoreVersion = 1;
         play.Score = scorer.Score;
         play.AvgHitDifficulty = scorer.AverageHitDifficulty;

         if (!HasParticipant)
         {
            Debug.LogWarning("[Leaderboard] Round ended with nobody picked, play not recorded");
            return play;
         }

         // Set before the volley check, so a round with zero volleys still becomes the pending
         // result even though it is not stored.
         PendingResult = play;

         if (play.SuccessfulVolleys == 0)
         {
            Debug.Log("[Leaderboard] No successful volleys, play not recorded");
            return play;
         }

         Store.AddPlay(play);
         LeaderboardSync.Refresh();
         Debug.Log($"[Leaderboard] Play ended: {play.Score} pts, {play.SuccessfulVolleys} volleys, " +
                   $"best streak {play.BestVolleyStreak}, early={play.EndedEarly}");
         return play;
      }
   }
}
