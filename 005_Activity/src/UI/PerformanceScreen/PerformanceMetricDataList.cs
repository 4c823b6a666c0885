/*
 * Holds the configured metric assets and turns raw metric records into display containers. Records
 * are grouped by name, and names without a matching asset are dropped. Each remaining group
 * becomes one container, and the containers are sorted by priority, highest first.
 */
using System.Collections.Generic;
using System.Linq;
using General.Badges;
using JetBrains.Annotations;
using Metrics;
using UnityEngine;

namespace UI.PerformanceScreen
{
    [CreateAssetMenu(menuName = "Jaltador/PerformanceData/PerformanceMetricDataList")]
    public class PerformanceMetricDataList : ScriptableObject
    {
        /// <summary>
        /// Builds a new list on each access, ordered by priority lowest first, which is the reverse
        /// of GetDisplayedPerformanceMetrics.
        /// </summary>
        public List<PerformanceMetricData> AllMetricData => _metricData.OrderBy(m => m.DisplayPriority).ToList();
        
        [SerializeField] private List<PerformanceMetricData> _metricData = new List<PerformanceMetricData>();

        public List<PerformanceMetricContainer> GetDisplayedPerformanceMetrics(MetricManager metricManager)
        {
            return GetDisplayedPerformanceMetrics(metricManager.GetAllMetrics());
        }

        public List<PerformanceMetricContainer> GetDisplayedPerformanceMetrics(List<IMetric> allMetrics)
        {
            var metricContainers = new List<PerformanceMetricContainer>();

            // For example, records named A, A and B, where only A has an asset, give one container
            // holding both A records.
            foreach (var m in allMetrics.Select(m => m.Name).Distinct())
            {
                var data = GetDataForMetric(m);
                if (data == null) continue;

                var matchingMetrics = allMetrics.Where(i => i.Name == m);

                metricContainers.Add(new PerformanceMetricContainer(matchingMetrics.ToList(), data));
            }

            return metricContainers.OrderByDescending(m => m.Priority).ToList();
        }

        [CanBeNull]
        public PerformanceMetricData GetDataForMetric(MetricID metricID)
        {
            // If two assets share an ID, the first in the list wins; returns null when none
            // matches.
            return _metricData.FirstOrDefault(m => m.MetricID == metricID);
        }
        
        public List<PerformanceMetricData> GetDisplayedMetricsForCategory(BadgeCategory category)
        {
            // Kept in asset-list order, not sorted by priority.
            return _metricData.Where(m => m.Category == category).ToList();
        }

    }
}
