/*
 * Answers questions about saved play from the result list that the injected IPlayHistoryManager
 * holds: the latest result for a module or for today, the best recent score, whether a metric
 * value beats every earlier one, and activity totals. Every query reads GetResults afresh and
 * builds new lists, so nothing is cached and the manager's list is not changed here. Day windows
 * are half-open ranges on EndTime from local midnight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jaltador.Serializable;
using General.Configuration;
using Metrics;
using JetBrains.Annotations;
using General.Attributes;
using UnityEngine;

namespace General.PlayHistory
{
    public class PlayHistoryData
    {
        private readonly IPlayHistoryManager _manager;
        
        /// <summary>
        /// Compared against TimeToSuccess with &gt;=, so a session of exactly 30 seconds counts as
        /// play.
        /// </summary>
        public static TimeSpan ValidResultTime => TimeSpan.FromSeconds(30);
        
        public PlayHistoryData(IPlayHistoryManager manager)
        {
            _manager = manager;
        }

        [CanBeNull]
        public HomeResult GetLatestResultForModule(ModuleType type)
        {
            // Matches the exact module type, not its main type, and includes non-activity modules;
            // on a tie for the latest EndTime the first in list order wins.
            var results = _manager.GetResults().Where(r => r.ModuleType == type).ToList();
            if (!results.Any()) 
                return null;

            var mostRecentTime = results.Max(r => r.EndTime);
            return results.FirstOrDefault(r => r.EndTime == mostRecentTime);
        }

        public IEnumerable<HomeResult> GetTodaySessionResults()
        {
            // DateTimeOffset.Now.Date is the local calendar date, and GetDayResults turns it back
            // into a window from that local midnight to the next.
            return GetDayResults(DateTimeOffset.Now.Date);
        }

        public HomeResult GetLatestResultToday()
        {
            var resultsToday = GetDayResults(DateTimeOffset.Now.Date);
            return resultsToday.Any() ? resultsToday.OrderBy(result => result.EndTime).Last() : null;
        }

        [CanBeNull]
        public HomeResult GetBestScore(ModuleType moduleType, int numDaysChecked)
        {
            var today = DateTime.Today;
            // The cutoff is midnight numDaysChecked days ago, compared inclusively, so 7 covers
            // today plus the seven days before it; only ScoreVersion 2 or later competes, and
            // stable ordering keeps list order on equal scores.
            var dateCutoff = today.Subtract(TimeSpan.FromDays(numDaysChecked));
            
            return _manager.GetResults()
                .Where(r => r.ModuleType == moduleType && 
                            r.LocalResultDate.Date >= dateCutoff && 
                            r.ScoreVersion >= 2
                )
                .ToList()
                .OrderByDescending(r => r.Score)
                .FirstOrDefault();
        }

        public bool IsMetricResultPersonalBest(MetricID metricID, float value, bool excludeLatestResult = true)
        {
            // A fresh list each call, so removing the latest result below only affects this
            // comparison, not the manager's stored results.
            var all = GetAllActivityResults();

            if (excludeLatestResult)
            {
                HomeResult latest = GetLatestResultToday();
                all.Remove(latest);
            }

            List<IMetric> results = all
                .Select(r => r.GetMetricByID(metricID))
                .Where(m => m != null)
                .ToList();

            if (results.Count > 0)
            {
                var floatValues = new List<float>();

                foreach (var dist in results)
                {
                    if (float.TryParse(dist.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float floatVal))
                    {
                        floatValues.Add(floatVal);
                    }
                    else
                    {
                        Debug.LogWarning($"Unable to parse metric {dist.Name} : {dist.Value}");
                    }
                }

                // Strictly greater: with earlier values 12.5 and 9, a value of 12.5 is not a best
                // but 12.6 is; if nothing parses, the bar falls to 0 as when no metric exists.
                var maxMetricValue = floatValues.Count > 0 ? floatValues.Max() : 0;
                return value > maxMetricValue;
            }

            return value > 0;
        }

        /// <summary>
        /// Gets all results saved that ended on the specified local calendar day.
        /// </summary>
        private List<HomeResult> GetDayResults(DateTimeOffset date)
        {
            var results = _manager.GetResults();

            var localDate = date.LocalDateTime.Date;
            var queryStart = localDate.Date;
            var queryEnd = queryStart.AddDays(1);
            return GetSubset(results, queryStart, queryEnd);
        }

        /// <summary>
        /// Gets all results ever played, most recent first.
        /// </summary>
        public List<HomeResult> GetAllActivityResults()
        {
            return _manager
                .GetResults()
                .Where(r => IsModuleTypeIncludedAsSession(r.ModuleType))
                .OrderByDescending(r => r.StartTime)
                .ToList();
        }
        
        /// <summary>
        /// Gets all results played in the given month of the given year, most recent first.
        /// </summary>
        public List<HomeResult> GetActivityResultsForMonth(Month month, int year)
        {
            var allResults = GetAllActivityResults();
            return allResults.Where(m => m.StartTime.Month == (int)month && m.StartTime.Year == year).ToList();
        }

        public bool GetActivityPlayedToday(ModuleType type)
        {
            // Window runs from local midnight up to, but not including, now; it is not limited to
            // activity types, and comparing main module types lets a sub-module's session count
            // for its parent.
            var todayResults = GetSubset(_manager.GetResults(), DateTimeOffset.Now.Date, DateTimeOffset.Now).ToList();
            return todayResults
                .Where(r => r.TimeToSuccess >= ValidResultTime)
                .Any(r => ModuleTypeHelper.GetMainModuleType(r.ModuleType) == type);
        }
        
        public TimeSpan GetTotalTimeSpentInActivity(ModuleType moduleType)
        {
            var allResults = GetAllActivityResults();
            TimeSpan timeSpent = new TimeSpan();
            // No ValidResultTime threshold here, so short sessions add their time too.
            foreach (var result in allResults.Where(m => ModuleTypeHelper.GetMainModuleType(m.ModuleType) == moduleType).ToList())
            {
                timeSpent = timeSpent.Add(result.TimeToSuccess);
            }

            return timeSpent;
        }

        private List<HomeResult> GetSubset(List<HomeResult> list, DateTimeOffset start, DateTimeOffset end)
        {
            return list.Where(r => IsWithinRange(r, start, end)).ToList();
        }

        private bool IsWithinRange(HomeResult result, DateTimeOffset start, DateTimeOffset end)
        {
            // Half-open: a result ending exactly at end belongs to the next window, so adjacent
            // days never share one.
            return result.EndTime >= start && result.EndTime < end;
        }
        
        private bool IsModuleTypeIncludedAsSession(ModuleType type)
        {
            return ModuleTypeHelper.IsActivity(type);
        }
    }
}
