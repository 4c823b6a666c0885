using System;

namespace Activity.Pickleball.Leaderboard.Model
{
    /// <summary>
    /// A player as the meet knows them.
    /// </summary>
    [Serializable]
    public class CompetitionParticipant
    {
        public const int MaxNameLength = 100;

        public string ParticipantId;
        public string DisplayName;
        public string Organization;
        public bool IsHidden;

        /// <summary>A GUID may arrive in 'N' or 'D' form; both are brought to 'D' so they compare equal as text. Anything else is kept as is.</summary>
        public static string NormalizeId(string id) => Guid.TryParse(id, out var guid) ? guid.ToString() : id;
    }
}
