/*
 * Collects pickleball metrics on top of the shared activity metric manager. The constructor
 * registers hit and point counters, and adds a sidestep distance metric only for standing users.
 * The controllers call the Report methods as play happens.
 */
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using WCF;

namespace Activity.Pickleball
{
    using global::General.Configuration;
    using Metrics;

    public class PickleballMetricManager : ActivityMetricManager
    {
        /// <summary>
        /// Scales raw avatar x movement before it is recorded; for example, a 0.1 unit move adds
        /// 0.03 to the sidestep distance.
        /// </summary>
        const float MovementAmountMultiplier = 0.3f;
        
        private readonly IntMetric _numHits = new IntMetric(MetricID.numShots);
        private readonly IntMetric _pointsScored = new IntMetric(MetricID.pointsScored);
        private readonly DistanceMetric _distSidestepped = new DistanceMetric(MetricID.distSidestepped);

        public PickleballMetricManager(ModuleType pickleballType) :
            base(pickleballType, Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance)
        {
            AddChildMetric(_numHits);
            AddChildMetric(_pointsScored);
            // Seated users are moved automatically instead of by their body, so no sidestep
            // distance is registered for them.
            if (GlobalBehaviours.Global.UserSettings.Stance == SimpleStance.Standing)
                AddChildMetric(_distSidestepped);
        }

        public void ReportHit()
        {
            _numHits.Increment();
        }

        public void ReportPointScored()
        {
            _pointsScored.Increment();
        }

        public void ReportSideStepAmount(float movementAmount)
        {
            _distSidestepped.Increment(movementAmount * MovementAmountMultiplier);
        }
    }
}
