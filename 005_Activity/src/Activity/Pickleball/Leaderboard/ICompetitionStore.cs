/*
 * Contracts for the pickleball leaderboard: a store holds the competition, its participants and
 * its plays, and ranks them by period, while a portal fetches snapshots and posts plays. Portal
 * results come back through callbacks that carry a WCF.Status and the response, not as return
 * values.
 */
using System.Collections.Generic;
using Activity.Pickleball.Leaderboard.Model;

namespace Activity.Pickleball.Leaderboard
{
    /// <summary>
    /// Keeps confirmed facts separate from pending replay while deriving display state.
    /// </summary>
    public interface ICompetitionStore
    {
        Competition Competition { get; }

        /// <summary>
        /// Nullable, matching the shape of CompetitionSnapshot.AsOfUtc.
        /// </summary>
        System.DateTime? AsOfUtc { get; }

        System.DateTime ServerUtcNow { get; }

        bool IsPlayOpen { get; }

        IReadOnlyList<CompetitionParticipant> Participants { get; }

        IReadOnlyList<CompetitionPlay> Plays { get; }

        IReadOnlyList<CompetitionPlay> PendingPlays { get; }

        /// <summary>
        /// organization is optional and defaults to null.
        /// </summary>
        CompetitionParticipant AddParticipant(string displayName, string organization = null);

        IReadOnlyList<CompetitionParticipant> SearchParticipants(string query);

        CompetitionParticipant GetParticipant(string participantId);

        void AddPlay(CompetitionPlay play);

        void ApplySnapshot(Activity.Pickleball.Leaderboard.Model.CompetitionSnapshot snapshot);

        /// <summary>
        /// Pending plays are removed by PlaySessionId, the first serialized member of
        /// CompetitionPlay.
        /// </summary>
        void RemovePendingPlay(string playSessionId);

        /// <summary>
        /// Gives one ranking for each LeaderboardPeriod, Today or Overall.
        /// </summary>
        List<LeaderboardEntry> GetRanking(LeaderboardPeriod period);

        LeaderboardEntry GetEntry(string participantId, LeaderboardPeriod period);

        void Reset();
    }

    /// <summary>
    /// Internal, so only this assembly can implement or call it.
    /// </summary>
    internal interface ILeaderboardPortal
    {
        void GetCompetitionSnapshot(System.Action<WCF.Status, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionSnapshotResponse> onComplete);
        void PostCompetitionPlay(OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayRequest request, System.Action<WCF.Status, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayResponse> onComplete);
    }
}
