/*
 * Collects cycling metrics for the base metric manager: a knee-raise count and an arm lateral
 * extension count. Both are registered with the base as child metrics in the constructor.
 */
using General;
using UnityEngine;

namespace Activity.Cycling.Controllers
{
    public class CyclingMetricManager : Activity.ActivityMetricManager
    {
        public CyclingMetricManager()
            : base(
                global::General.Configuration.ModuleType.Cycling, 
                global::General.Globals.Singleton<WCF.PortalService>.Instance, 
                global::General.Globals.Singleton<global::General.PlayHistory.PlayHistoryManager>.Instance)
        {
            AddChildMetric(_numKneeRaises);
            AddChildMetric(_numArmLateralExtensions);
        }

        private float _kneeRaiseAmount;
        readonly Jaltador.Serializable.IntMetric _numKneeRaises = new Jaltador.Serializable.IntMetric(Metrics.MetricID.numKneeRaises);

        readonly Jaltador.Serializable.IntMetric _numArmLateralExtensions = new Jaltador.Serializable.IntMetric(Metrics.MetricID.numArmLateralExtensions);

        public void ReportArmExtension()
        {
            _numArmLateralExtensions.Increment();
        }

        public void ReportKneeRaise(float amount)
        {
            // Fractional amounts accumulate and the count is the ceiling of the total: 0.4 then
            // 0.4 gives 1, and a third 0.4 gives 2.
            _kneeRaiseAmount += amount;
            _numKneeRaises.SetValue(Mathf.CeilToInt(_kneeRaiseAmount));
        }
    }
}
