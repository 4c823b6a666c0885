/*
 * Builds ranked leaderboard rows from participants and plays. Rank keeps visible participants that
 * have an id and filters plays to active ones inside the competition window. For the Today period
 * it also keeps only plays on the current competition day found by TodayFor. It then sums and
 * orders each participant's plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.Pickleball.Leaderboard.Model;

namespace Activity.Pickleball.Leaderboard
{
   /// <summary>
   /// One ranked row. Score is the sum of the counted play scores, and ScoreReachedUtc is the
   /// latest end time among them.
   /// </summary>
   public class LeaderboardEntry
   {
      public int Rank;
      public CompetitionParticipant Participant;
      public int Score;
      public int BestPlayScore;
      public int BestVolleyStreak;
      public int PlayCount;
      public DateTime ScoreReachedUtc;
   }

   public static class LeaderboardRanker
   {
      /// <summary>
      /// Null means the competition has not started, so no day exists. After the end, the latest
      /// listed day start inside [StartUtc, EndUtc) is used, falling back to StartUtc, so the board
      /// keeps showing the final day.
      /// </summary>
      private static DateTime? TodayFor(DateTime nowUtc, Competition competition)
      {
         if (competition == null)
            return nowUtc.Date;

         if (nowUtc < competition.StartUtc)
            return null;

         return nowUtc >= competition.EndUtc
            ? (competition.DayStartsUtc.Where(d => d >= competition.StartUtc && d < competition.EndUtc)
                                       .DefaultIfEmpty(competition.StartUtc)
                                       .Max())
            : competition.DayStartFor(nowUtc);
      }

      private static DateTime DayStartFor(DateTime utc, Competition competition)
      {
         return competition?.DayStartFor(utc) ?? utc.Date;
      }

      public static List<LeaderboardEntry> Rank(IEnumerable<CompetitionParticipant> participants,
                                                IEnumerable<CompetitionPlay> plays,
                                                LeaderboardPeriod period,
                                                Competition competition,
                                                DateTime nowUtc)
      {
         // Hidden or id-less participants are dropped, and duplicate ids keep the first
         // occurrence.
         var byParticipant = participants.Where(p => !p.IsHidden && p.ParticipantId != null)
                                         .GroupBy(p => p.ParticipantId)
                                         .ToDictionary(g => g.Key, g => g.First());

         DateTime? today = period == LeaderboardPeriod.Today ? TodayFor(nowUtc, competition) : null;
         if (period == LeaderboardPeriod.Today && today == null)
            return new List<LeaderboardEntry>();

         // Participants with no qualifying play get no row. Ties on total score fall to the best
         // single play, then best streak, then the earlier ScoreReachedUtc, then ordinal id; a
         // total of 30 with best 20 outranks 30 with best 15.
         var entries = plays.Where(p => p.IsActive
                                        && p.ParticipantId != null
                                        && byParticipant.ContainsKey(p.ParticipantId)
                                        && (competition == null || competition.IsOpenAt(p.StartUtc))
                                        && (!today.HasValue || DayStartFor(p.StartUtc, competition) == today.Value))
                            .GroupBy(p => p.ParticipantId)
                            .Select(g => new LeaderboardEntry
                            {
                               Participant = byParticipant[g.Key],
                               Score = g.Sum(p => p.Score),
                               BestPlayScore = g.Max(p => p.Score),
                               BestVolleyStreak = g.Max(p => p.BestVolleyStreak),
                               PlayCount = g.Count(),
                               ScoreReachedUtc = g.Max(p => p.EndUtc)
                            })
                            .OrderByDescending(e => e.Score)
                            .ThenByDescending(e => e.BestPlayScore)
                            .ThenByDescending(e => e.BestVolleyStreak)
                            .ThenBy(e => e.ScoreReachedUtc)
                            .ThenBy(e => e.Participant.ParticipantId, StringComparer.Ordinal)
                            .ToList();

         // Ranks run 1..n with no shared ranks, even for equal scores.
         for (int i = 0; i < entries.Count; i++)
            entries[i].Rank = i + 1;

         return entries;
      }
   }
}
