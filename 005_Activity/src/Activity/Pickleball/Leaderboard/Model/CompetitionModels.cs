/*
 * Data-contract models for a pickleball competition: its time window and award rules, its
 * participants, its plays, and a snapshot that bundles all of them with an as-of time. DataMember
 * Order fixes the order of serialized members, so renumbering a member changes the serialized
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Activity.Pickleball.Leaderboard.Model
{
    [DataContract]
    public sealed class Competition
    {
        [DataMember(Order = 0)]
        public DateTime StartUtc { get; set; }

        [DataMember(Order = 1)]
        public DateTime EndUtc { get; set; }

        /// <summary>
        /// No list property has an initializer, so a freshly constructed instance holds null lists
        /// until one is assigned.
        /// </summary>
        [DataMember(Order = 2)]
        public List<Rule> Rules { get; set; }

        [DataMember(Order = 3)]
        public int AwardsPositionLimit { get; set; }
    }

    [DataContract]
    public sealed class Rule
    {
        [DataMember(Order = 0)]
        public List<string> ActiveScopes { get; set; }

        [DataMember(Order = 1)]
        public List<string> Awards { get; set; }
    }

    [DataContract]
    public sealed class CompetitionParticipant
    {
        [DataMember(Order = 0)]
        public string Id { get; set; }

        [DataMember(Order = 1)]
        public string DisplayName { get; set; }

        [DataMember(Order = 2)]
        public string Organization { get; set; }
    }

    [DataContract]
    public sealed class CompetitionPlay
    {
        [DataMember(Order = 0)]
        public string PlaySessionId { get; set; }

        [DataMember(Order = 1)]
        public string ParticipantId { get; set; }

        /// <summary>
        /// Kept as a string, not a DateTime, so its format is whatever the producer writes.
        /// </summary>
        [DataMember(Order = 2)]
        public string ParticipantLocalDate { get; set; }

        [DataMember(Order = 3)]
        public int Points { get; set; }

        /// <summary>
        /// A DateTimeOffset, so the offset is kept, unlike the UTC DateTime fields in this file.
        /// </summary>
        [DataMember(Order = 4)]
        public DateTimeOffset CompletedAt { get; set; }
    }

    [DataContract]
    public sealed class CompetitionSnapshot
    {
        /// <summary>
        /// Nullable, so a snapshot can carry no as-of time; ICompetitionStore.AsOfUtc has the same
        /// shape.
        /// </summary>
        [DataMember(Order = 0)]
        public DateTime? AsOfUtc { get; set; }

        [DataMember(Order = 1)]
        public TimeSpan AuthoritativeOffsetBasis { get; set; }

        [DataMember(Order = 2)]
        public List<CompetitionParticipant> Participants { get; set; }

        [DataMember(Order = 3)]
        public Competition Competition { get; set; }

        [DataMember(Order = 4)]
        public List<CompetitionPlay> Plays { get; set; }
    }
}
