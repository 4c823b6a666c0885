/*
 * Turns a list of serialized results into the two lists shown on the card. From pulls the activity
 * results out of the play history and hands them to FromResults. FromResults drops results shorter
 * than PlayHistoryData.ValidResultTime, then sums minutes, counts sessions and keeps the latest
 * local date for each main module type. Those per-module totals become the Overall ranking, and
 * Recent turns the kept results, newest start first, into the Recent list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using Jaltador.Serializable;

namespace General.PlayHistory
{
    /// <summary>
    /// The per-activity play counts behind the Activity Play card, built from the serialized results.
    /// </summary>
    public class ActivityPlayTotals
    {
        /// <summary>
        /// How many results are kept in MostRecentFirst.
        /// </summary>
        public const int RecentKept = 10;

        /// <summary>
        /// Ranked by total minutes played, most first. The card's Overall list.
        /// </summary>
        public IReadOnlyList<ActivityPlay> MostPlayedFirst { get; }

        /// <summary>
        /// The most recent results, at most RecentKept. The card's Recent list.
        /// </summary>
        public IReadOnlyList<ActivityPlay> MostRecentFirst { get; }

        private ActivityPlayTotals(IReadOnlyList<ActivityPlay> mostPlayedFirst, IReadOnlyList<ActivityPlay> mostRecentFirst)
        {
            MostPlayedFirst = mostPlayedFirst;
            MostRecentFirst = mostRecentFirst;
        }

        public static ActivityPlayTotals From(PlayHistoryData history)
        {
            // A null history passes null on, and FromResults then returns two empty lists.
            return FromResults(history?.GetAllActivityResults());
        }

        public static ActivityPlayTotals FromResults(IReadOnlyList<HomeResult> results)
        {
            var minutesByModule = new Dictionary<ModuleType, double>();
            var sessionsByModule = new Dictionary<ModuleType, int>();
            var lastPlayedByModule = new Dictionary<ModuleType, DateTime>();
            var valid = new List<HomeResult>();

            if (results != null)
            {
                foreach (var result in results)
                {
                    // Results that are too short are left out of both the totals and the Recent
                    // list.
                    if (result.TimeToSuccess < PlayHistoryData.ValidResultTime)
                    {
                        continue;
                    }
                    valid.Add(result);

                    var module = ModuleTypeHelper.GetMainModuleType(result.ModuleType);
                    // A module not seen yet reads back 0, so the first result for it starts each
                    // sum from zero.
                    minutesByModule.TryGetValue(module, out var minutes);
                    minutesByModule[module] = minutes + result.TimeToSuccess.TotalMinutes;
                    sessionsByModule.TryGetValue(module, out var sessions);
                    sessionsByModule[module] = sessions + 1;

                    var localResultDate = result.LocalResultDate;
                    // Each module added to the minutes dictionary is also added to the sessions
                    // and last-played dictionaries in this same pass, so the lookups in the
                    // ranking below never miss.
                    if (!lastPlayedByModule.TryGetValue(module, out var lastPlayed) || localResultDate > lastPlayed)
                    {
                        lastPlayedByModule[module] = localResultDate;
                    }
                }
            }

            var mostPlayedFirst = minutesByModule
                .Select(entry => new ActivityPlay(entry.Key, PlayDays.WholeMinutes(entry.Value, sessionsByModule[entry.Key]), sessionsByModule[entry.Key], lastPlayedByModule[entry.Key]))
                .OrderByDescending(play => play.Minutes).ThenByDescending(play => play.Sessions).ThenBy(play => play.Module.ToString(), StringComparer.Ordinal)
                .ToList();

            return new ActivityPlayTotals(mostPlayedFirst, Recent(valid));
        }

        private static IReadOnlyList<ActivityPlay> Recent(List<HomeResult> valid)
        {
            return valid
                .OrderByDescending(result => result.StartTime)
                .Take(RecentKept)
                .Select(result => new ActivityPlay(ModuleTypeHelper.GetMainModuleType(result.ModuleType), PlayDays.WholeMinutes(result.TimeToSuccess.TotalMinutes, 1), 1, result.LocalResultDate))
                .ToList();
        }
    }
}
