/*
 * Adds two Rock Climb metrics, sidestep distance and arm-raise count, as child metrics of the base
 * manager. The base is built for the RockClimb module with the portal and play-history singletons.
 */
using Metrics;
using WCF;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using UnityEngine;

namespace Activity.RockClimbing.Controllers {
    /// <summary>
    /// Metric reporting methods for the Rock Climb game
    /// </summary>
    public class RockClimbMetricManager : ActivityMetricManager {
        private readonly DistanceMetric _distSidestepped = new DistanceMetric(MetricID.distSidestepped);
        private readonly IntMetric _numArmRaises = new IntMetric(MetricID.numArmRaises);

        public RockClimbMetricManager()
            : base(ModuleType.RockClimb, Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance) {
            AddChildMetric(_distSidestepped);
            AddChildMetric(_numArmRaises);
        }

        #region Public Methods

        public void ReportArmRaise() {
            _numArmRaises.Increment();
        }

        public void ReportSideStepDistance(float amount) {
            // Abs makes steps either way add distance: -0.3 and 0.3 each add 0.3.
            _distSidestepped.Increment(Mathf.Abs(amount));
        }
        
        #endregion
    }
}
