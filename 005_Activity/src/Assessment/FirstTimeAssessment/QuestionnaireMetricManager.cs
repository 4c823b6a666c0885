/*
 * Holds the three questionnaire answers as typed metrics under the Questionnaire module of the
 * AssessmentMetricManager base. Each property reads and writes its metric's typed value directly.
 * The base constructor is handed the portal service and play history singletons, so those
 * singletons are reached whenever an instance is built, which the controller does in Awake.
 */
using Activity.Configs;
using General;
using General.Configuration;
using General.PlayHistory;
using Jaltador.Serializable;
using Metrics;
using WCF;

namespace Assessment.FirstTimeAssessment
{
    public class QuestionnaireMetricManager : AssessmentMetricManager
    {
        private readonly Metric<HowTheyGetUpFromChair> _howTheyGetUpMetric = new Metric<HowTheyGetUpFromChair>(MetricID.questionHowStandUpFromChair, MetricUnit.None);
        private readonly Metric<WalkAmountPerDay> _walkAmountMetric = new Metric<WalkAmountPerDay>(MetricID.questionWalkAmountPerDay, MetricUnit.None);
        private readonly Metric<WalkFrequency> _walkFrequencyMetric = new Metric<WalkFrequency>(MetricID.questionWalkFrequency, MetricUnit.None);

        public WalkFrequency WalkFrequency
        {
            get => _walkFrequencyMetric.ValueTyped;
            set => _walkFrequencyMetric.ValueTyped = value;
        }

        public WalkAmountPerDay WalkAmountPerDay
        {
            get => _walkAmountMetric.ValueTyped;
            set => _walkAmountMetric.ValueTyped = value;
        }

        public HowTheyGetUpFromChair HowTheyGetUpFromChair
        {
            get => _howTheyGetUpMetric.ValueTyped;
            set => _howTheyGetUpMetric.ValueTyped = value;
        }

        /// <summary>
        /// Each metric is registered with the base as a child. A metric field that is not added
        /// here would hold a value the base is never given.
        /// </summary>
        public QuestionnaireMetricManager() : base(ModuleType.Questionnaire, General.Globals.Singleton<PortalService>.Instance, General.Globals.Singleton<PlayHistoryManager>.Instance)
        {
            AddChildMetric(_howTheyGetUpMetric);
            AddChildMetric(_walkAmountMetric);
            AddChildMetric(_walkFrequencyMetric);
        }
    }
}
