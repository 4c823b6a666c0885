using System.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Activity.Pickleball.Leaderboard.Model;
using UnityEngine;

namespace Activity.Pickleball.Leaderboard
{
    /// <summary>
    /// The meet as last seen, in one file the booth keeps between restarts: the definition, who is playing, and every play so
    /// far. It is a read-through cache of what the portal holds, so the player search keeps working through an outage and a
    /// play recorded when the portal is unreachable is kept until it can be sent.
    /// </summary>
    public class LocalCompetitionStore : ICompetitionStore
    {
        private readonly string _filePath;
        private readonly Func<DateTime> _utcNow;

        private CompetitionFile _data;

        public Competition Competition => _data.Competition;

        public DateTime? AsOfUtc => _data.AsOfUtc;
        /// <summary>
        /// Booth clock plus the offset saved from the last snapshot; before any snapshot the offset
        /// is 0 and this is the booth clock.
        /// </summary>
        public DateTime ServerUtcNow => _utcNow().AddSeconds(_data.ClockOffsetSeconds);
        public bool IsPlayOpen => Competition != null && Competition.IsOpenAt(ServerUtcNow);

        /// <summary>
        /// A new list on every read; callers get a copy, and confirmed participants come before
        /// pending ones.
        /// </summary>
        public IReadOnlyList<CompetitionParticipant> Participants =>
            _data.Participants.Concat(_data.PendingParticipants).ToList();

        /// <summary>
        /// Pending plays are shifted by the clock offset on the way out so they line up with
        /// server-timed plays; the stored copies keep booth time.
        /// </summary>
        public IReadOnlyList<CompetitionPlay> Plays => _data.Plays
            .Concat(_data.PendingPlays.Select(p => p.ShiftedBy(TimeSpan.FromSeconds(_data.ClockOffsetSeconds)))).ToList();

        public IReadOnlyList<CompetitionPlay> PendingPlays => _data.PendingPlays;

        /// <summary>Next to the booth's other persistent data, outside the game install.</summary>
        public static string DefaultDirectory => Path.Combine(Application.persistentDataPath, "leaderboard");

        public LocalCompetitionStore(string filePath = null, Func<DateTime> utcNow = null)
        {
            _filePath = filePath ?? Path.Combine(DefaultDirectory, "competition.json");
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
            Load();
        }

        /// <summary>
        /// Records a participant the player typed in, with a new ParticipantId, as pending.
        /// </summary>
        public CompetitionParticipant AddParticipant(string displayName, string organization = null)
        {
            var participant = new CompetitionParticipant
            {
                ParticipantId = Guid.NewGuid().ToString(),
                DisplayName = Clip(displayName),
                Organization = Clip(organization)
            };

            // Saved at once so a restart does not lose a name typed offline.
            _data.PendingParticipants.Add(participant);
            Save();
            return participant;
        }

        public IReadOnlyList<CompetitionParticipant> SearchParticipants(string query)
        {
            // Hidden participants never show in search, even with an exact match.
            var visible = Participants.Where(p => !p.IsHidden);
            if (string.IsNullOrWhiteSpace(query))
                return visible.OrderBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();

            query = query.Trim();
            return visible
                .Where(p => (p.DisplayName?.IndexOf(query, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0
                            || (p.Organization?.IndexOf(query, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0)
                .OrderBy(p => p.DisplayName?.StartsWith(query, StringComparison.OrdinalIgnoreCase) == true ? 0 : 1)
                .ThenBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public CompetitionParticipant GetParticipant(string participantId) => Participants.FirstOrDefault(p => p.ParticipantId == participantId);

        public void AddPlay(CompetitionPlay play)
        {
            // Idempotent: the same PlaySessionId arriving twice (a retry, a replay) stays one play.
            if (Plays.Any(p => p.PlaySessionId == play.PlaySessionId)) return;

            _data.PendingPlays.Add(play);
            Save();
        }

        public void ApplySnapshot(CompetitionSnapshot snapshot)
        {
            /*
             * Participants that still have plays waiting to be sent are kept as pending, so those plays do not lose their
             * participant if the snapshot leaves them out.
             */
            var queued = new HashSet<string>(_data.PendingPlays.Select(p => p.ParticipantId));
            // Only confirmed participants are copied: pending ones stay in their list anyway and
            // are pruned below once the portal knows them.
            var typedInMeanwhile = _data.Participants.Where(p => queued.Contains(p.ParticipantId)).ToList();

            _data.AsOfUtc = snapshot.AsOfUtc;
            /* The server clock as a difference, so the portal's zone does not have to be this booth's. */
            _data.ClockOffsetSeconds = (snapshot.AsOfUtc - _utcNow()).TotalSeconds;
            _data.Competition = snapshot.Competition;
            _data.Participants = snapshot.Participants.ToList();
            _data.Plays = snapshot.Plays.ToList();
            // Skips ids already pending, so the same participant is never listed twice.
            _data.PendingParticipants.AddRange(typedInMeanwhile.Where(c => _data.PendingParticipants.All(p => p.ParticipantId != c.ParticipantId)));

            // Must come before the pruning, so an id the portal sends in another form still
            // matches its pending copy.
            NormalizeIds();

            var known = new HashSet<string>(_data.Participants.Select(p => p.ParticipantId));
            // A pending participant the portal now returns is confirmed and leaves the pending
            // list.
            _data.PendingParticipants.RemoveAll(p => known.Contains(p.ParticipantId));
            Save();
        }

        public void RemovePendingPlay(string playSessionId)
        {
            // Saves only when something was removed; an unknown id is a silent no-op.
            if (_data.PendingPlays.RemoveAll(p => p.PlaySessionId == playSessionId) > 0) Save();
        }

        public List<LeaderboardEntry> GetRanking(LeaderboardPeriod period) =>
            LeaderboardRanker.Rank(Participants, Plays, period, Competition, ServerUtcNow);

        public LeaderboardEntry GetEntry(string participantId, LeaderboardPeriod period) =>
            GetRanking(period).FirstOrDefault(e => e.Participant.ParticipantId == participantId);

        /// <summary>Empties the store and saves it empty.</summary>
        public void Reset()
        {
            _data = new CompetitionFile();
            Save();
        }

        /// <summary>Brings every id to one canonical form, so the same id compares equal as text.</summary>
        private void NormalizeIds()
        {
            foreach (var participant in _data.Participants.Concat(_data.PendingParticipants))
                participant.ParticipantId = CompetitionParticipant.NormalizeId(participant.ParticipantId);

            foreach (var play in _data.Plays.Concat(_data.PendingPlays))
                play.ParticipantId = CompetitionParticipant.NormalizeId(play.ParticipantId);
        }

        private static string Clip(string value)
        {
            value = value?.Trim();
            return string.IsNullOrEmpty(value) || value.Length <= CompetitionParticipant.MaxNameLength
                ? value
                : value.Substring(0, CompetitionParticipant.MaxNameLength);
        }

        private void Load()
        {
            if (File.Exists(_filePath))
            {
                try
                {
                    var loaded = JsonConvert.DeserializeObject<CompetitionFile>(File.ReadAllText(_filePath), JsonSettings);
                    if (loaded != null)
                    {
                        _data = loaded;
                        // Ids in a file written earlier may be in either form; normalizing on load
                        // keeps lookups by text working.
                        NormalizeIds();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    /* Set the broken file aside rather than overwrite it. */
                    var path = _filePath + ".corrupt-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");

                    try
                    {
                        // If the move fails the broken file stays, and the next Save replaces it.
                        File.Move(_filePath, path);
                    }
                    catch (Exception moveEx)
                    {
                        Debug.LogError($"[Leaderboard] Could not move {_filePath} aside: {moveEx.Message}");
                    }

                    Debug.LogError($"[Leaderboard] Could not read {_filePath}, moved to {path} and starting fresh: {ex.Message}");
                }
            }

            // Reached when there is no file, it held null, or reading failed: the store starts
            // empty.
            _data = new CompetitionFile();
        }

        private void Save()
        {
            try
            {
                // Created on every save, so a directory removed while running is restored.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));

                var tempPath = _filePath + ".tmp";
                File.WriteAllText(tempPath, JsonConvert.SerializeObject(_data, JsonSettings));

                /* Replace rather than delete then move, so a failure mid-way leaves the previous file in place. */
                if (File.Exists(_filePath))
                    File.Replace(tempPath, _filePath, null);
                else
                    File.Move(tempPath, _filePath);
            }
            catch (Exception ex)
            {
                // A failed save is only logged; memory keeps the change and the next successful
                // save writes it.
                Debug.LogError($"[Leaderboard] Could not save {_filePath}: {ex.Message}");
            }
        }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        [Serializable]
        private class CompetitionFile
        {
            public Competition Competition;
            public DateTime? AsOfUtc;
            public double ClockOffsetSeconds;
            public List<CompetitionParticipant> Participants = new List<CompetitionParticipant>();
            public List<CompetitionPlay> Plays = new List<CompetitionPlay>();

            /* Not yet confirmed by the portal. */
            public List<CompetitionParticipant> PendingParticipants = new List<CompetitionParticipant>();
            public List<CompetitionPlay> PendingPlays = new List<CompetitionPlay>();
        }
    }
}
