/*
 * Metric manager with module type None, built on the singleton portal service and play history
 * manager, adding nothing of its own.
 */
using General.Globals;

namespace Activity
{
    public class EmptyActivityMetricManager : ActivityMetricManager
    {
        public EmptyActivityMetricManager() : base(global::General.Configuration.ModuleType.None, Singleton<WCF.PortalService>.Instance,
            Singleton<global::General.PlayHistory.PlayHistoryManager>.Instance)
        {
        }
    }
}
