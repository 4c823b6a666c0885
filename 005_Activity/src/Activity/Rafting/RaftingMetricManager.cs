/*
 * Collects arm-raise and lateral-reach results as they are reported and turns them into success
 * shares at the end. Each report adds its successes to a completed-count metric and its number of
 * arms to a private total, and CalculateFinalMetrics divides one by the other. The four metric
 * objects are registered as children in the constructor; the two totals are plain fields.
 */
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using WCF;

namespace Activity.Rafting
{
    public class RaftingMetricManager : ActivityMetricManager
    {
        private readonly PercentMetric _armRaiseSuccess = new PercentMetric(Metrics.MetricID.armRaiseSuccess);
        private readonly PercentMetric _lateralReachSuccess = new PercentMetric(Metrics.MetricID.lateralReachSuccess);
        private int _totalPossibleRaises;

        private int _totalPossibleLateralExtensions;

        // Completed ones
        private readonly IntMetric _numArmRaises = new IntMetric(Metrics.MetricID.numArmRaises);

        private readonly IntMetric _numLateralExtensions = new IntMetric(Metrics.MetricID.numArmLateralExtensions);

        public RaftingMetricManager(IPortalServiceValvotix portalService, IPlayHistoryManager manager) : base(
            ModuleType.Rafting, portalService, manager)
        {
            AddChildMetric(_armRaiseSuccess);
            AddChildMetric(_lateralReachSuccess);
            AddChildMetric(_numArmRaises);
            AddChildMetric(_numLateralExtensions);
        }
        
        /// <summary>
        /// The parameterless constructor passes the PortalService and PlayHistoryManager
        /// singletons.
        /// </summary>
        public RaftingMetricManager() : this(Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance)
        {
        }

        public override void CalculateFinalMetrics()
        {
            base.CalculateFinalMetrics();

            // With nothing reported the divisor is zero, so the share keeps its value of 0.
            if (_totalPossibleRaises > 0)
            {
                // The float cast avoids integer division: 3 raises out of 4 possible gives 0.75
                // rather than 0.
                _armRaiseSuccess.ValueTyped = (float) _numArmRaises.ValueTyped / _totalPossibleRaises;
            }
            if (_totalPossibleLateralExtensions > 0)
            {
                _lateralReachSuccess.ValueTyped = (float) _numLateralExtensions.ValueTyped / _totalPossibleLateralExtensions;
            }
        }

        public void ReportArmRaise(int numSuccess, int numArms)
        {
            // Two reports of (1, 2) leave 2 successes out of 4 possible, a share of 0.5 once final
            // metrics are calculated.
            _totalPossibleRaises += numArms;
            _numArmRaises.AddToValue(numSuccess);
        }
        
        public void ReportLateralExtension(int numSuccess, int numArms)
        {
            _totalPossibleLateralExtensions += numArms;
            _numLateralExtensions.AddToValue(numSuccess);
        }
    }
}
