/*
 * Editor-created asset describing how one metric is shown: its ID, unit, badge category, icon,
 * display priority and a target value. The name keys follow the patterns
 * "Stats/Metric/{MetricID}DisplayName" and "Stats/Metric/{MetricID}UnitDisplayName", and the
 * localized text is looked up again on each access.
 */
using General.Badges;
using General.Extensions;
using UnityEngine;

namespace UI.PerformanceScreen
{
    [CreateAssetMenu(menuName = "Jaltador/PerformanceData/PerformanceMetricData")]
    public class PerformanceMetricData : ScriptableObject
    {
        [SerializeField] private Metrics.MetricID _metricID;
        [SerializeField] private Metrics.MetricUnit _unit;
        /// <summary>
        /// New assets start in the Legs category until it is changed in the inspector.
        /// </summary>
        [SerializeField] private BadgeCategory _category = BadgeCategory.Legs;
        [SerializeField] private Sprite _icon;
        [SerializeField] private int _displayPriority;

        [SerializeField] private float _targetValue;

        public Metrics.MetricID MetricID => _metricID;
        public Metrics.MetricUnit Unit => _unit;
        public BadgeCategory Category => _category;
        public Sprite Icon => _icon;
        public int DisplayPriority => _displayPriority;

        public float TargetValue => _targetValue;

        public string DisplayNameKey => $"Stats/Metric/{MetricID}DisplayName";
        public string DisplayName => DisplayNameKey.GetLocalizedText();
        public string UnitDisplayNameKey => $"Stats/Metric/{MetricID}UnitDisplayName";
        public string UnitDisplayName => UnitDisplayNameKey.GetLocalizedText();
    }
}
