/*
 * Counts attempted and successful squats and weight shifts during play. At the end it turns each
 * pair into a success fraction. The public constructor takes the portal service and play history
 * singletons. If no squats were reported, both squat metrics are removed from the report. The
 * shift metrics are never removed.
 */
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using Metrics;
using WCF;

namespace Activity.SlalomEasy
{
    public class SlalomMetricManager : ActivityMetricManager
    {
        public SlalomMetricManager() : this(Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance) {}

        private SlalomMetricManager(IPortalServiceValvotix portalService, IPlayHistoryManager manager) : base(ModuleType.Slalom, portalService, manager)
        {
            // Only these four child metrics are registered. The attempt totals are plain fields
            // and are not reported.
            AddChildMetric(_weightShiftSuccess);
            AddChildMetric(_squatSuccess);
            AddChildMetric(_numWeightShifts);
            AddChildMetric(_numSquats);
        }

        private int _totalPossibleShifts;
        private int _totalPossibleSquats;

        private readonly PercentMetric _weightShiftSuccess = new PercentMetric(MetricID.weightShiftSuccess);
        private readonly PercentMetric _squatSuccess = new PercentMetric(MetricID.squatSuccess);

        private readonly IntMetric _numWeightShifts = new IntMetric(MetricID.numWeightShifts);
        private readonly IntMetric _numSquats = new IntMetric(MetricID.numSquats);

        public override void CalculateFinalMetrics()
        {
            base.CalculateFinalMetrics();

            // Weight Shift Success
            if (_totalPossibleShifts > 0)
            {
                // For example, 8 successful shifts out of 10 gives 0.8. With no shifts reported,
                // the value keeps its default.
                _weightShiftSuccess.ValueTyped = ((float)_numWeightShifts.ValueTyped / _totalPossibleShifts);
            }
            
            // Squat Success
            if (_totalPossibleSquats > 0)
            {
                _squatSuccess.ValueTyped = ((float)_numSquats.ValueTyped / _totalPossibleSquats);
            }
            else
            {
                // With no squat attempts, both squat metrics are dropped rather than reported as
                // zero.
                RemoveChildMetric(_squatSuccess);
                RemoveChildMetric(_numSquats);
            }
        }

        public void ReportSquat(bool isSuccess)
        {
            // Every report counts as an attempt, and only successes add to the count.
            _totalPossibleSquats++;

            if (isSuccess) _numSquats.Increment();
        }

        public void ReportWeightShift(bool isSuccess)
        {
            _totalPossibleShifts++;

            if (isSuccess) _numWeightShifts.Increment();
        }
    }
}
