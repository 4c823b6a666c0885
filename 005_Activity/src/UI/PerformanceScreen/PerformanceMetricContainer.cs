/*
 * Gathers every metric record sharing one ID into a single displayable total, paired with its
 * configuration asset. The constructor copies the ID, unit, category, icon and priority from the
 * asset and sums the group's values once. Display names are still read from the asset on each
 * access. Localization keys are built from the metric ID, and GetFullSummary joins the formatted
 * value, the metric's summary text and a period label.
 */
using System;
using System.Collections.Generic;
using General.Badges;
using General.Extensions;
using UnityEngine;

namespace UI.PerformanceScreen
{
    public class PerformanceMetricContainer
    {
        private PerformanceMetricData Data { get; }
        public Metrics.MetricID MetricID { get; }
        public BadgeCategory Category { get; }
        public Sprite Icon { get; }
        public int Priority { get; }

        private float _value { get; }
        public float Value => _value;

        public Metrics.MetricUnit Unit { get; }

        public string DisplayValue => Metrics.MetricTools.GetDisplayValue(_value, Unit);

        public string DisplayNameKey => Data.DisplayNameKey;
        public string DisplayName => Data.DisplayName;
        public string UnitDisplayNameKey => Data.UnitDisplayNameKey;
        public string UnitDisplayName => Data.UnitDisplayName;

        public string WeekSummaryKey => $"Stats/Metric/{MetricID}Summary";
        public string WeekSummary => WeekSummaryKey.GetLocalizedText();

        public string DescriptionKey => $"Stats/Metric/{MetricID}Description";
        public string Description => DescriptionKey.GetLocalizedText();

        private const string LastSessionKey = "Stats/Performance/LastSession";
        private const string LastWeekKey = "Stats/Performance/LastWeek";
        private const string PrevWeekKey = "Stats/Performance/PrevWeek";

        public PerformanceMetricContainer(List<Metrics.IMetric> metricGroup, PerformanceMetricData data)
        {
            Data = data;
            MetricID = data.MetricID;
            Unit = data.Unit;
            Category = data.Category;
            Icon = data.Icon;
            Priority = data.DisplayPriority;

            // Computed once here, so later changes to the metric list passed in are not reflected
            // in Value.
            _value = Metrics.MetricTools.GetSumValue(metricGroup);
        }

        public string GetFullSummary(int weekOffset)
        {
            // Offsets map as follows: 0 to last session, -1 to last week, and -2 or below (for
            // example -5) to the previous-week label. Any positive offset throws.
            if (weekOffset > 0) throw new Exception("Week Offset must be 0 or less");

            var weekKey = LastSessionKey;
            if (weekOffset == -1) weekKey = LastWeekKey;
            else if (weekOffset < -1) weekKey = PrevWeekKey;

            // For example, this gives "<value> <summary> <period>", so all three translations must
            // read well in that order.
            return $"{DisplayValue} {WeekSummary} {weekKey.GetLocalizedText()}";
        }
    }
}
