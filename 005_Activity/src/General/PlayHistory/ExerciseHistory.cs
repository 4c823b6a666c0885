using System;
using System.Collections.Generic;
using System.Linq;
using General.Configuration;

namespace General.PlayHistory
{
    /// <summary>
    /// One row of the exercise history page: an exercise, and what the player has played of it.
    /// An exercise the player has never played still has a row, with nothing in it.
    /// </summary>
    public readonly struct ExerciseHistoryEntry
    {
        public ModuleType Module { get; }

        public int Minutes { get; }
        public int Plays { get; }

        /// <summary>None when the exercise has never been played.</summary>
        public DateTime? LastPlayed { get; }

        public bool HasBeenPlayed => LastPlayed != null;

        public ExerciseHistoryEntry(ModuleType module, int minutes, int plays, DateTime? lastPlayed)
        {
            Module = module;
            Minutes = minutes;
            Plays = plays;
            LastPlayed = lastPlayed;
        }
    }

    /// <summary>
    /// What a player has been doing, exercise by exercise.
    ///
    /// The exercises come from the catalogue, so one never played still has a row; one the player
    /// has played that the catalogue does not name is added after them.
    /// </summary>
    public static class ExerciseHistory
    {
        /// <summary>
        /// The page's rows: played exercises before unplayed ones, then newest played first or most
        /// played first as the sort asks, and otherwise in the order they were listed.
        /// </summary>
        public static IReadOnlyList<ExerciseHistoryEntry> Entries(IEnumerable<ModuleType> catalogue,
                                                                  ActivityPlayTotals played, ExerciseSort sort)
        {
            // one row per distinct exercise
            List<ModuleType> exercises = new();
            // The set is shared with the played loop below, so an exercise that is in the
            // catalogue never gets a second row.
            HashSet<ModuleType> added = new();
            if (catalogue != null)
            {
                foreach (ModuleType module in catalogue)
                {
                    if (added.Add(module)) { exercises.Add(module); }
                }
            }

            // what was played of each, and a row for any played exercise the catalogue does not name
            Dictionary<ModuleType, ActivityPlay> play = new();
            if (played != null)
            {
                // Later duplicates of a module in the played totals overwrite earlier ones.
                foreach (ActivityPlay entry in played.MostPlayedFirst)
                {
                    play[entry.Module] = entry;
                    // Played exercises the catalogue does not name go after the catalogue rows, in
                    // most-played order.
                    if (added.Add(entry.Module)) { exercises.Add(entry.Module); }
                }
            }

            // The index is the order of listing, used as the final tie-break so rows that tie keep
            // that order.
            IEnumerable<(int index, ExerciseHistoryEntry row)> rows = exercises.Select((module, index) => {
                bool has = play.TryGetValue(module, out ActivityPlay measured);
                return (index, new ExerciseHistoryEntry(
                            module, has ? measured.Minutes : 0, has ? measured.Sessions : 0,
                            has ? measured.LastPlayed : null));
            });

            // Unplayed rows come last under either sort. Any sort other than Recent orders by
            // minutes, then by plays.
            return (sort == ExerciseSort.Recent
                        ? rows.OrderBy(r => r.row.HasBeenPlayed ? 0 : 1)
                              .ThenByDescending(r => r.row.LastPlayed ?? DateTime.MinValue)
                              .ThenByDescending(r => r.row.Minutes)
                        : rows.OrderBy(r => r.row.HasBeenPlayed ? 0 : 1)
                              .ThenByDescending(r => r.row.Minutes)
                              .ThenByDescending(r => r.row.Plays))
                .ThenBy(r => r.index)
                .Select(r => r.row)
                .ToList();
        }
    }
}
