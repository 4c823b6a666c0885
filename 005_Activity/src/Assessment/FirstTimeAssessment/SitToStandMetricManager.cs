/*
 * Keeps the sit-to-stand rep count as an integer metric under the SitToStand module of the
 * AssessmentMetricManager base, and SitToStandReps reads and writes it directly. The base is
 * handed the portal service and play history singletons when the controller builds this in Awake.
 */
using General;
using General.Configuration;
using General.PlayHistory;
using Jaltador.Serializable;
using Metrics;
using WCF;

namespace Assessment.FirstTimeAssessment
{
    public class SitToStandMetricManager : AssessmentMetricManager
    {
        private readonly Metric<int> _sitToStandRepsMetric = new Metric<int>(MetricID.numSitToStands, MetricUnit.None);

        public int SitToStandReps
        {
            get => _sitToStandRepsMetric.ValueTyped;
            set => _sitToStandRepsMetric.ValueTyped = value;
        }

        public SitToStandMetricManager() : base(ModuleType.SitToStand, General.Globals.Singleton<PortalService>.Instance, General.Globals.Singleton<PlayHistoryManager>.Instance)
        {
            AddChildMetric(_sitToStandRepsMetric);
        }
    }
}
