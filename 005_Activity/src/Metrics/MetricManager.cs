/*
 * Tracks one module session. It accumulates elapsed time from per-frame Update calls together with
 * any metrics a subclass registers, then turns them into a single HomeResult. That result is
 * queued to the portal service and saved to play history, at most once per instance and only if
 * the result type passes its validity rule. MetricTools parses metric strings with the invariant
 * culture, sums metrics that share a name, converts meters to feet and seconds to minutes, and
 * formats values for either en-US or fr-CA. MetricUnitHelper maps MetricUnit values to and from
 * their wire strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.Configs;
using General;
using General.Badges;
using General.Configuration;
using General.PlayHistory;
using General.Utilities;

using Jaltador.Serializable;

using UnityEngine;
using WCF;
using Globals = General.Globals;


namespace Metrics
{
    /// <summary>
    /// Subclasses extend it by registering child metrics and overriding the validity rule, the
    /// pre-save hook, the level configs and the difficulty.
    /// </summary>
    public class MetricManager
    {
        /// <summary>
        /// Becomes true only after both the portal queue and the local save return, and it blocks
        /// every later save on this instance.
        /// </summary>
        public bool SavedResults { get; private set; }

        private readonly ModuleType _moduleType;
        private readonly List<IMetric> _childMetrics = new List<IMetric>();
        private readonly List<IMetric> _globalMetrics = new List<IMetric>();
        /// <summary>
        /// Holds elapsed seconds as a float; it is the only global metric, so it always appears
        /// first in GetAllMetrics.
        /// </summary>
        private readonly TimeMetric _timeElapsedMetric = new TimeMetric(MetricID.timeToSuccess);
        /// <summary>
        /// Captured when the instance is constructed, not on the first Update, so setup time before
        /// play counts toward StartTime.
        /// </summary>
        private readonly DateTimeOffset _startTime = DateTimeOffset.Now;
        private readonly IPortalServiceValvotix _portalService;
        private readonly IPlayHistoryManager _manager;

        /// <summary>
        /// Uses the global singletons; the other constructor lets the portal service and history
        /// manager be supplied directly.
        /// </summary>
        public MetricManager(ModuleType moduleType) : this(moduleType, Globals.Singleton<PortalService>.Instance, Globals.Singleton<PlayHistoryManager>.Instance)
        {
        }

        public MetricManager(ModuleType moduleType, IPortalServiceValvotix portalService, IPlayHistoryManager manager)
        {
            _portalService = portalService;
            _manager = manager;
            _globalMetrics.Add(_timeElapsedMetric);
            _moduleType = moduleType;
        }

        public TimeSpan TimeElapsed => _timeElapsedMetric.ValueAsTimeSpan;

        /// <summary>
        /// A partial result needs at least 5 seconds of accumulated time, so quitting at 4.9 s
        /// saves nothing.
        /// </summary>
        private bool SufficientTimeElapsed => TimeElapsed.TotalSeconds >= 5;
        
        public void Update(float deltaTime)
        {
            // The caller must pass the frame delta in seconds each frame; time only advances
            // through this call, so skipped calls mean lost time.
            _timeElapsedMetric.ValueTyped += deltaTime;
        }

        public void SaveResultsIfValid(ResultType resultType)
        {
            // Convenience overload: it records an invalid RPE and an empty badge list.
            SaveResultsIfValid(resultType, RPEValue.InvalidRPE, new List<BadgeProgress>());
        }
        
        public void SaveResultsIfValid(ResultType resultType, RPEValue rpe, List<BadgeProgress> badgeProgress)
        {
            var valid = IsResultValid(resultType);

            // A second call after a successful save logs false and does nothing, even when the
            // result type differs.
            var willSaveResults = valid && !SavedResults;
            Debug.LogFormat("SaveFinalResults - {0}", willSaveResults);
            
            if (willSaveResults)
            {
                SaveResults(resultType, rpe, badgeProgress);
            }
        }
        
        protected virtual bool IsResultValid(ResultType type)
        {
            switch (type)
            {
                case ResultType.IsFinished:
                    return true;
                case ResultType.IsPartial:
                    return SufficientTimeElapsed;
                default:
                    // Any ResultType value besides the two handled here throws, so new enum
                    // members must be added to this switch.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        /// <summary>
        /// The order matters: the hook runs first so a subclass can update its metrics before they
        /// are captured, then the result is queued remotely and saved locally.
        /// </summary>
        private void SaveResults(ResultType isFinished, RPEValue rpe, List<BadgeProgress> badgeProgress)
        {
            SaveAndSend_PreHook();

            var result = CreateModuleResult(isFinished, rpe, badgeProgress);
            
            Debug.LogFormat("Result: {0}", result);

            _portalService.QueueResult(result);
            _manager.Save(result);
            // If either call above throws, the flag stays false and a later SaveResultsIfValid
            // call will try again.
            SavedResults = true;
        }

        protected virtual void SaveAndSend_PreHook()
        {
        }

        protected void AddChildMetric(IMetric metric)
        {
            _childMetrics.Add(metric);
        }

        /// <summary>
        /// List.Remove only takes out the first match, so a metric added twice stays registered
        /// once.
        /// </summary>
        protected void RemoveChildMetric(IMetric metric)
        {
            if (_childMetrics.Contains(metric))
            {
                _childMetrics.Remove(metric);
            }
        }

        /// <summary>
        /// Returns a new list on each call, with global metrics first and then child metrics in the
        /// order they were added.
        /// </summary>
        public List<IMetric> GetAllMetrics()
        {
            var metrics = new List<IMetric>();
            
            _globalMetrics.ForEach(m => metrics.Add(m));
            _childMetrics.ForEach(m => metrics.Add(m));
            
            return metrics;
        }

        protected virtual List<LevelConfig> GetConfigs()
        {
            // Defaults are null configs and a difficulty of -1 when a subclass does not override
            // these.
            return null;
        }
        
        protected virtual int GetDifficulty()
        {
            return -1;
        }

        private HomeResult CreateModuleResult(ResultType resultType, RPEValue rpe, List<BadgeProgress> badgeProgress)
        {
            // EndTime is stamped at build time, and IsFinished is true only for
            // ResultType.IsFinished; a partial result is stored as unfinished.
            return new HomeResult
            {
                Configs = GetConfigs(),
                Difficulty = GetDifficulty(),
                EndTime = DateTimeOffset.Now,
                IsFinished = resultType == ResultType.IsFinished,
                Metrics = GetAllMetrics(),
                ModuleType = _moduleType,
                StartTime = _startTime,
                ScoreVersion = 2,
                RPE = rpe,
                BadgeProgress = badgeProgress
            };
        }
    }

    public static class MetricTools
    {
        private const float FeetPerMeter = 3.2808f;

        /// <summary>
        /// Example: metrics named "reps" with values "1.5" and "2" give 3.5; an empty list gives 0,
        /// and any name differing from the first one throws.
        /// </summary>
        public static float GetSumValue(List<IMetric> input)
        {
            if (input.Count == 0)
            {
                return 0;
            }
            
            var exMetric = input[0];
                                    
            if( input.Any(m => m.Name != exMetric.Name) )
            {
                throw new Exception("All metrics should have the same ID");
            }

            // Any value that cannot be parsed adds 0 to the sum rather than failing it.
            return input.Sum(GetValueAsFloat);
        }

        public static float GetValueAsFloat(this IMetric metric)
        {
            if (metric == null)
            {
                Debug.LogError("Null metric");
                return 0;
            }

            try
            {
                // The invariant culture makes "1.5" parse the same way on every device locale;
                // "1,5" throws, which is logged, and 0 is returned.
                return float.Parse(metric.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to parse {metric.Name} - {metric.Value} - {e}");
                return 0;
            }
        }

        public static int GetValueAsInt(this IMetric metric)
        {
            // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
            return Mathf.RoundToInt(GetValueAsFloat(metric));
        }
        
        public static TimeSpan GetValueAsTimeSpan(this IMetric metric)
        {
            // The stored value is read as seconds: "90" gives 1 minute 30 seconds.
            return TimeSpan.FromSeconds(GetValueAsFloat(metric));
        }

        public static float ToDisplayUnits(float value, MetricUnit unit)
        {
            switch (unit)
            {
                case MetricUnit.Meters:
                    // Example: 10 m becomes 32.808 ft.
                    return value * FeetPerMeter;
                case MetricUnit.Time:
                    // Seconds become fractional minutes: 90 becomes 1.5.
                    return (float)TimeSpan.FromSeconds(value).TotalMinutes;
                default:
                    return value;
            }
        }

        public static string GetDisplayValue(float value, MetricUnit unit)
        {
            // Determine culture based on the player's language choice
            var culture = new System.Globalization.CultureInfo(GlobalBehaviours.Global.UserSettings.PlayingUser.Language == General.Localization.Language.English ? "en-US" : "fr-CA");

            switch (unit)
            {
                case MetricUnit.None:
                case MetricUnit.Sets:
                    // Counts are rounded to whole numbers and print the same in either culture.
                    return Mathf.RoundToInt(value).ToString();
                case MetricUnit.Meters:
                case MetricUnit.Time:
                    // The "0.#" format shows at most one decimal and drops a trailing zero: 10 m
                    // gives "32.8" in en-US and "32,8" in fr-CA, while 60 s gives "1".
                    return string.Format(format: "{0:0.#}", provider: culture, arg0: ToDisplayUnits(value, unit));
                default:
                    // Any other unit always shows exactly one decimal, for example "45.0".
                    return value.ToString("f1", provider: culture);
            }
        }
    }
    
    public static class MetricUnitHelper
    {
        private const string DegreesWcfString = "degrees";
        private const string TimeWcfString = "hh:mm:ssDOTffffff";
        private const string MetersWcfString = "m";
        private const string MetersPerSecWcfString = "mPERs";
        private const string PercentWcfString = "percent";
        private const string PercentMax1WcfString = "percentMax1";
        private const string SetWcfString = "sets";
        
        /// <summary>
        /// Null or empty input maps to None without logging; an unknown string logs an error and
        /// also returns None.
        /// </summary>
        public static MetricUnit FromWcfToMetricUnit(string wcfValue)
        {
            if (string.IsNullOrEmpty(wcfValue))
            {
                return MetricUnit.None;
            }

            switch (wcfValue)
            {
                case DegreesWcfString:
                    return MetricUnit.Degrees;
                    
                case TimeWcfString:
                    return MetricUnit.Time;
                    
                case MetersWcfString:
                    return MetricUnit.Meters;
                    
                case MetersPerSecWcfString:
                    return MetricUnit.MetersPerSec;
                    
                case PercentWcfString:
                    return MetricUnit.Percent;
                    
                case PercentMax1WcfString:
                    return MetricUnit.PercentMax1;
                    
                case SetWcfString:
                    return MetricUnit.Sets;

                default:
                    Debug.LogErrorFormat("Undefined unit for string: {0}", wcfValue);
                    return MetricUnit.None;
            }
        }

        /// <summary>
        /// None maps to null, while an unknown unit logs and maps to an empty string; both map back
        /// to None through FromWcfToMetricUnit.
        /// </summary>
        public static string ToWcfString(this MetricUnit unit)
        {
            switch (unit)
            {
                case MetricUnit.None:
                    return null;
                    
                case MetricUnit.Degrees:
                    return DegreesWcfString;
                    
                case MetricUnit.Time:
                    return TimeWcfString;
                    
                case MetricUnit.Meters:
                    return MetersWcfString;
                    
                case MetricUnit.MetersPerSec:
                    return MetersPerSecWcfString;
                    
                case MetricUnit.Percent:
                    return PercentWcfString;
                    
                case MetricUnit.PercentMax1:
                    return PercentMax1WcfString;
                    
                case MetricUnit.Sets:
                    return SetWcfString;
                    
                default:
                    Debug.LogErrorFormat("Undefined unit: {0}", unit);
                    return string.Empty;
            }
        }
    }
}
