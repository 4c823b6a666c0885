/*
 * Stores one play session's result and converts it to and from the portal's WCFHomeResult. The
 * stored parts are its id, difficulty, UTC start and end times, level configs, metrics, RPE, score
 * version and badge progress. The finished flag and RPE travel inside the metric list rather than
 * as fields of their own. The WCF constructor pulls both out by metric name, and ToWCF appends the
 * finished flag back as an extra metric. The module type is kept as a string and parsed on every
 * read. Score and FiveStarScore are looked up lazily from the metrics and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using OBTENEX.Portal.Contract.WCFModels;
using Activity.Configs;
using General.Badges;
using General.Configuration;
using General.Globals;
using General.Utilities;
using Metrics;
using UnityEngine;


namespace Jaltador.Serializable
{
    [System.Serializable]
    public class HomeResult
    {
        /// <summary>
        /// Module types that mark a result as a local test entry rather than a play session: a
        /// result whose module type is unknown has no portal form (ToWCF cannot send it), so the
        /// portal never holds it.
        /// </summary>
        public static class HomeResultType
        {
            public const ModuleType TestResult = ModuleType.None;
        }

        /// <summary>
        /// A fresh GUID string for results made locally, or the portal's PlaySessionId when built
        /// from a WCFHomeResult; ToWCF sends it back as PlaySessionId.
        /// </summary>
        [SerializeField] private string _id;
        
        [SerializeField] private int _difficulty;
        public string Id => _id;
        public int Difficulty
        {
            get => _difficulty;
            set => _difficulty = value;
        }

        /// <summary>
        /// Starts as an empty list, but the setter accepts null, so ToWCF and ToString both handle
        /// a null list.
        /// </summary>
        [SerializeField] [CanBeNull] private List<LevelConfig> _configs = new List<LevelConfig>();
        public List<LevelConfig> Configs
        {
            get => _configs;
            set => _configs = value;
        }
        
        /// <summary>
        /// _startTimeUtc and _endTimeUtc hold UTC DateTime values; StartTime and EndTime wrap them
        /// as offset-zero DateTimeOffset values.
        /// </summary>
        [SerializeField] private DateTime _endTimeUtc;
        
        [SerializeField] private bool _isFinished;
        public bool IsFinished
        {
            get => _isFinished;
            set => _isFinished = value;
        }

        /// <summary>
        /// No initializer, so this is null until assigned; ToWCF and ToString check for null before
        /// use.
        /// </summary>
        [SerializeField] private List<IMetric> _metrics;
        public List<IMetric> Metrics
        {
            get => _metrics;
            set => _metrics = value;
        }

        /// <summary>
        /// Holds the enum name of the module type rather than the enum itself; the ModuleType
        /// property parses and writes it.
        /// </summary>
        [SerializeField] private string _moduleType;
        
        [SerializeField] private DateTime _startTimeUtc;
        
        [SerializeField] private int _scoreVersion;
        public int ScoreVersion
        {
            get => _scoreVersion;
            set => _scoreVersion = value;
        }
        
        
        /// <summary>
        /// InvalidRPE is also what the WCF constructor falls back to when no readable RPE metric is
        /// present.
        /// </summary>
        [SerializeField] private RPEValue _rpe = RPEValue.InvalidRPE;
        public RPEValue RPE
        {
            get => _rpe;
            set => _rpe = value; 
        }
        
        
        [SerializeField] private List<BadgeProgress> _badgeProgress = new List<BadgeProgress>();
        public List<BadgeProgress> BadgeProgress
        {
            get => _badgeProgress;
            set => _badgeProgress = value;
        }

        /// <summary>
        /// Only the id is assigned; the lists come from their field initializers and everything
        /// else keeps default values.
        /// </summary>
        public HomeResult()
        {
            _id = Guid.NewGuid().ToString();
        }
        
        // ReSharper disable once SuggestBaseTypeForParameter
        public HomeResult(WCFHomeResult wcfResult)
        {
            // Configs is replaced only when the portal sends a list; otherwise it stays the empty
            // list from the field initializer.
            _id = wcfResult.PlaySessionId;

            if (wcfResult.ConfigurationList != null)
            {
                Configs = wcfResult.ConfigurationList.Select((WCFLevelConfiguration wcfConfig) => new LevelConfig(wcfConfig)).ToList();
            }

            Difficulty = wcfResult.Difficulty;
            EndTime = wcfResult.EndTime;
            IsFinished = WcfHomeResultIsFinished(wcfResult);
            // Every portal metric becomes a string-typed Metric; Metrics stays null when the
            // portal sends none.
            Metrics = wcfResult.Metrics?.Select(WcfToStringMetric).ToList();
            // Goes through ModuleTypeHelper.FromWcf and then the property setter, which stores the
            // enum name as a string.
            ModuleType = ModuleTypeHelper.FromWcf(wcfResult.ModuleType);
            StartTime = wcfResult.StartTime;
            ScoreVersion = wcfResult.ScoreVersion;
            RPE = WcfHomeResultRpe(wcfResult);
            BadgeProgress = wcfResult.BadgeProgress.Select((WCFBadgeProgress progress) => new BadgeProgress(progress)).ToList();
        }

        public WCFHomeResult ToWCF()
        {
            // Stays null when there are no metrics, so neither the metrics nor an isFinished entry
            // are sent in that case.
            List<WCFMetric> wcfMetrics = null;
            if (_metrics != null)
            {
                wcfMetrics = _metrics?.Select((IMetric m) => m.ToWCF()).ToList();
                // The finished flag is sent as an extra metric whose value is bool.ToString()
                // output ("True" or "False"); WcfHomeResultIsFinished reads it back with the same
                // form.
                WCFMetric isFinishedMetric = new WCFMetric
                {
                    Name = MetricID.isFinished.ToString(),
                    Unit = MetricUnit.None.ToWcfString(),
                    Value = IsFinished.ToString()
                };
                wcfMetrics!.Add(isFinishedMetric);
            }

            // The RPE field is not written here, so an RPE set on this object is not part of the
            // outgoing result.
            WCFHomeResult result = new WCFHomeResult
            {
                BadgeProgress = _badgeProgress.Select((BadgeProgress progress) => progress.ToWcf()).ToArray(),
                ConfigurationList = _configs?.Select((LevelConfig c) => c.ToWCF()).ToArray(),
                Difficulty = _difficulty,
                EndTime = _endTimeUtc,
                Metrics = wcfMetrics?.ToArray(),
                ModuleType = ModuleTypeHelper.ToWcf(ModuleType).Value,
                PlaySessionId = _id,
                ScoreVersion = _scoreVersion,
                StartTime = _startTimeUtc
            };
            
            return result;
        }

        /// <summary>
        /// Multi-line text dump for logs. Badge times print only the Seconds component of
        /// TimeEarned, so 1 minute 5 seconds shows as "5 sec".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{ModuleTypeHelper.ToWcf(ModuleType)}");
            sb.AppendLine($"Time: {_startTimeUtc} - {_endTimeUtc}");
            sb.AppendLine($"IsFinished: {_isFinished}");
            sb.AppendLine($"Difficulty: {_difficulty}");
            sb.AppendLine($"RPE: {_rpe}");
            sb.AppendLine("Metrics:");
            if (_metrics != null)
            {
                _metrics.ForEach(m => { sb.AppendLine($"- {m}"); });
            }
            else
            {
                sb.AppendLine("- null");
            }

            sb.AppendLine("Configs:");
            if (_configs != null)
            {
                _configs.ForEach(c => { sb.AppendLine($"- {c.Type} - {c.Value}"); });
            }
            else
            {
                sb.AppendLine("- null");
            }

            sb.AppendLine("Badge Progress:");
            if (_badgeProgress != null)
            {
                foreach (BadgeProgress progress in _badgeProgress)
                {
                    sb.AppendLine($"- {progress.Category} - {progress.TimeEarned.Seconds} sec");
                }
            }
            else
            {
                sb.AppendLine("- null");
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// True only when an isFinished metric exists and its value equals "True" exactly; the
        /// comparison is case-sensitive, so "true" gives false.
        /// </summary>
        private static bool WcfHomeResultIsFinished(WCFHomeResult wcfResult)
        {
            WCFMetric isFinishedMetric = wcfResult.Metrics?.FirstOrDefault((WCFMetric metric) => metric.Name == MetricID.isFinished.ToString());
            if (isFinishedMetric != null)
                return isFinishedMetric.Value == true.ToString();
            return false;
        }
        
        /// <summary>
        /// Finds the ratePerceivedExertionV2 metric and parses its value as an RPEValue, ignoring
        /// case; a missing metric or an unparseable value gives InvalidRPE.
        /// </summary>
        private static RPEValue WcfHomeResultRpe(WCFHomeResult wcfResult)
        {
            WCFMetric rpeMetric = wcfResult.Metrics?.FirstOrDefault(metric => metric.Name == MetricID.ratePerceivedExertionV2.ToString());
            if (rpeMetric != null && System.Enum.TryParse(rpeMetric.Value, true, out RPEValue rpeValue))
                return rpeValue;
            return RPEValue.InvalidRPE;
        }
        
        // ReSharper disable once SuggestBaseTypeForParameter
        private static IMetric WcfToStringMetric(WCFMetric wcfMetric)
        {
            // The raw portal value is kept as a string; the Metric(WCFMetric) constructor turns
            // Time-unit values into whole seconds.
            return new Metric<string>(wcfMetric);
        }
        
        /// <summary>
        /// Returns the first metric whose parsed Name matches, or null if there is none.
        /// </summary>
        [CanBeNull]
        public IMetric GetMetricByID(MetricID metricID) => _metrics.FirstOrDefault(m => m.Name == metricID);

        /// <summary>
        /// With no recorded badge progress, builds one entry instead: the module's primary
        /// category, looked up for the Standing stance, with TimeToSuccess as the earned time.
        /// </summary>
        public List<BadgeProgress> GetBadgeProgressOrFallback()
        {
            if (_badgeProgress.Any())
            {
                return _badgeProgress;
            }

            BadgeCategory primaryCategory = BadgeVariables.GetPrimaryCategoryForModule(ModuleType, SimpleStance.Standing);
            BadgeProgress fallbackProgress = new BadgeProgress { Category = primaryCategory, TimeEarned = TimeToSuccess };
            return new List<BadgeProgress> { fallbackProgress };
        }
        /// <summary>
        /// Reads the timeToSuccess metric; if it is absent, logs a warning and returns
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan TimeToSuccess
        {
            get
            {
                IMetric m = _metrics.FirstOrDefault(m => m.Name == MetricID.timeToSuccess);
                if (m == null)
                {
                    Debug.LogWarning($"No timeToSuccess for {ModuleType}");
                    return new TimeSpan();
                }
                return m.GetValueAsTimeSpan();
            }
        }
        
        /// <summary>
        /// Caches the pointScore metric value. Zero means "not yet read", so a real score of 0 is
        /// looked up again on every access.
        /// </summary>
        private int _score; // Backing field
        public int Score
        {
            get
            {
                if (_score == 0) // Calculate only if not already set
                {
                    IMetric m = _metrics.FirstOrDefault(m => m.Name == MetricID.pointScore);
                    if (m == null)
                    {
                        Debug.LogWarning($"No pointScore for {ModuleType}");
                        return 0;
                    }
                    _score = m.GetValueAsInt();
                }
                return _score;
            }
        }

        /// <summary>
        /// Same caching as Score, except that any value at or below 0 triggers a fresh lookup.
        /// </summary>
        private float _fiveStarScore;
        public float FiveStarScore
        {
            get
            {
                // A missing fiveStarScore metric gives 0, as with Score.
                if (_fiveStarScore <= 0)
                {
                    var m = _metrics.FirstOrDefault(m => m.Name == MetricID.fiveStarScore);
                    if (m == null)
                    {
                        Debug.LogWarning($"No fiveStarScore for {ModuleType}");
                        return 0;
                    }
                    _fiveStarScore = m.GetValueAsFloat();
                }
                return _fiveStarScore;
            }
        }

        /// <summary>
        /// The setter converts any offset to UTC, so 10:00 +02:00 is stored as 08:00; the getter
        /// always returns offset zero.
        /// </summary>
        public DateTimeOffset EndTime
        {
            get => new DateTimeOffset(_endTimeUtc, TimeSpan.Zero);
            set => _endTimeUtc = value.UtcDateTime;
        }

        /// <summary>
        /// Parses the stored name ignoring case, with ModuleType.None passed as the fallback value.
        /// </summary>
        public ModuleType ModuleType
        {
            get => ConvertNoThrow.ToEnum(_moduleType, ModuleType.None, true);
            set => _moduleType = value.ToString();
        }

        public DateTimeOffset StartTime
        {
            get => new DateTimeOffset(_startTimeUtc, TimeSpan.Zero);
            set => _startTimeUtc = value.UtcDateTime;
        }

        /// <summary>
        /// Calendar date of the start time in the device's local time zone; for example, 23:30 UTC
        /// read on a UTC+2 device falls on the next day.
        /// </summary>
        public DateTime LocalResultDate
        { 
            get
            {
                DateTime resultDate = TimeZoneInfo.ConvertTime(_startTimeUtc, TimeZoneInfo.Utc, TimeZoneInfo.Local).Date;
                return resultDate;
            }
        }
    }
}
