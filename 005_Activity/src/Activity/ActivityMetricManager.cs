/*
 * Holds an activity's perceived exertion rating, point score and five-star score as child metrics
 * of a MetricManager, and hands stored level configs and difficulty to the base class through its
 * overrides. InitializeData stores those two values; before it runs, the base receives null
 * configs and a difficulty of -1. Derived managers may override CalculateFinalMetrics, which does
 * nothing here. Before saving and sending, the exertion metric is detached if it still holds its
 * -1 marker for no rating.
 */
using System.Collections.Generic;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using Metrics;
using WCF;

namespace Activity
{
    public class ActivityMetricManager : MetricManager
    {
        /// <summary>
        /// Casts between the enum and the int kept in the metric; the constructor's -1 stands for
        /// no rating given.
        /// </summary>
        public Configs.RPEValue RPE
        {
            get => (Configs.RPEValue)_rpeMetric.ValueTyped;
            set => _rpeMetric.ValueTyped = (int)value;
        }

        private readonly Metric<int> _rpeMetric;
        private readonly Metric<int> _scoreMetric;
        private readonly Metric<float> _fiveStarScoreMetric;

        private List<LevelConfig> _configs;
        /// <summary>
        /// Stays -1 until InitializeData is called.
        /// </summary>
        private int _difficulty = -1;

        protected ActivityMetricManager(global::General.Configuration.ModuleType moduleType, IPortalServiceValvotix portalService,
            IPlayHistoryManager manager) : base(moduleType, portalService, manager)
        {
            _rpeMetric = new Metric<int>(MetricID.ratePerceivedExertionV2, MetricUnit.None)
                { ValueTyped = -1 };

            _scoreMetric = new Metric<int>(MetricID.pointScore, MetricUnit.None) { ValueTyped = 0 };

            _fiveStarScoreMetric = new Metric<float>(MetricID.fiveStarScore, MetricUnit.None) { ValueTyped = 0f };

            AddChildMetric(_rpeMetric);
            AddChildMetric(_scoreMetric);
            AddChildMetric(_fiveStarScoreMetric);
        }

        public void InitializeData(List<LevelConfig> configs, int difficulty)
        {
            _configs = configs;
            _difficulty = difficulty;
        }

        public void SetScore(int score, float fiveStarScore)
        {
            _scoreMetric.ValueTyped = score;
            _fiveStarScoreMetric.ValueTyped = fiveStarScore;
        }

        public virtual void CalculateFinalMetrics()
        {
        }

        protected override void SaveAndSend_PreHook()
        {
            base.SaveAndSend_PreHook();

            // Only an unchanged -1 triggers removal, so any rating set through RPE, including
            // other enum values, stays attached after the base pre-hook has run.
            if (_rpeMetric.ValueTyped == -1)
                RemoveChildMetric(_rpeMetric);
        }

        protected override List<LevelConfig> GetConfigs()
            => _configs;

        protected override int GetDifficulty()
            => _difficulty;
    }
}
