/*
 * Converts between the portal's WCF contract types and the leaderboard model. Incoming snapshots
 * are mapped field by field into model objects, with every DateTime normalized to UTC and null
 * arrays turned into empty lists. Outgoing participants and finished plays are mapped back into
 * request objects. The methods share no state.
 */
using System;
using System.Linq;
using Activity.Pickleball.Leaderboard.Model;
using OBTENEX.Portal.Contract.WCFModels;

namespace Activity.Pickleball.Leaderboard
{
   public static class CompetitionWire
   {
      /// <summary>
      /// Local times are shifted to UTC. Unspecified values are relabeled as UTC without changing
      /// the clock value, so a wire time of 10:00 Unspecified stays 10:00 UTC.
      /// </summary>
      private static DateTime AsUtc(DateTime value)
      {
         return value.Kind switch
         {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
         };
      }

      /// <summary>
      /// A null Competition stays null in the model, and null Participants or Plays become empty
      /// lists, so callers can enumerate them without null checks.
      /// </summary>
      public static CompetitionSnapshot ToModel(WCFCompetitionSnapshotResponse response)
      {
         return new CompetitionSnapshot
         {
            AsOfUtc = AsUtc(response.AsOfUtc),
            Competition = response.Competition == null ? null : ToModel(response.Competition),
            Participants = (response.Participants ?? Array.Empty<WCFCompetitionParticipant>()).Select(ToModel).ToList(),
            Plays = (response.Plays ?? Array.Empty<WCFCompetitionPlayRow>()).Select(ToModel).ToList()
         };
      }

      /// <summary>
      /// Expects a non-null wcf. Each listed day start is normalized on its own, and a null array
      /// yields an empty list.
      /// </summary>
      public static Competition ToModel(WCFCompetition wcf)
      {
         return new Competition
         {
            CompetitionId = wcf.CompetitionId,
            Name = wcf.Name,
            StartUtc = AsUtc(wcf.StartUtc),
            EndUtc = AsUtc(wcf.EndUtc),
            DayStartsUtc = (wcf.DayStartsUtc ?? Array.Empty<DateTime>()).Select(AsUtc).ToList(),
            PlayDurationSeconds = wcf.PlayDurationSeconds,
            PublicUrl = wcf.PublicUrl,
            PublicUrlQrPngBase64 = wcf.PublicUrlQrPngBase64
         };
      }

      public static CompetitionParticipant ToModel(WCFCompetitionParticipant wcf)
      {
         return new CompetitionParticipant
         {
            ParticipantId = wcf.ParticipantId,
            DisplayName = wcf.DisplayName,
            Organization = wcf.Organization,
            IsHidden = wcf.IsHidden
         };
      }

      /// <summary>
      /// Rows carry no competition id, challenge level or volley count, so those model fields are
      /// not set here.
      /// </summary>
      public static CompetitionPlay ToModel(WCFCompetitionPlayRow wcf)
      {
         return new CompetitionPlay
         {
            PlaySessionId = wcf.PlaySessionId,
            ParticipantId = wcf.ParticipantId,
            StartUtc = AsUtc(wcf.StartUtc),
            EndUtc = AsUtc(wcf.EndUtc),
            Score = wcf.Score,
            BestVolleyStreak = wcf.BestVolleyStreak,
            IsActive = wcf.IsActive
         };
      }

      public static WCFCompetitionParticipant ToWire(CompetitionParticipant participant)
      {
         return new WCFCompetitionParticipant
         {
            ParticipantId = participant.ParticipantId,
            DisplayName = participant.DisplayName,
            Organization = participant.Organization,
            IsHidden = participant.IsHidden
         };
      }

      /// <summary>
      /// The participant is sent as a full object, not as the play's ParticipantId. Play times pass
      /// through without the UTC normalization used on the way in. AvgHitDifficulty is rounded to
      /// four decimals before the decimal cast, so 0.123456 goes out as 0.1235.
      /// </summary>
      public static WCFCompetitionPlayRequest ToWire(CompetitionPlay play, CompetitionParticipant participant)
      {
         return new WCFCompetitionPlayRequest
         {
            CompetitionId = play.CompetitionId,
            Participant = ToWire(participant),
            PlaySessionId = play.PlaySessionId,
            StartUtc = play.StartUtc,
            EndUtc = play.EndUtc,
            ChallengeLevel = play.ChallengeLevel,
            WasSeated = play.WasSeated,
            ScoreVersion = play.ScoreVersion,
            Score = play.Score,
            SuccessfulVolleys = play.SuccessfulVolleys,
            BestVolleyStreak = play.BestVolleyStreak,
            AvgHitDifficulty = (decimal)Math.Round(play.AvgHitDifficulty, 4),
            EndedEarly = play.EndedEarly
         };
      }
   }
}
