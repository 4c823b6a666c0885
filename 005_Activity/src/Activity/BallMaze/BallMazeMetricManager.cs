/*
 * Adds a trunk-flexion counter as a child metric of the activity metric manager; the parameterless
 * constructor takes the portal service and play-history manager from their singletons.
 */
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using Metrics;
using UnityEngine;
using WCF;

namespace Activity.BallMaze
{
	public class BallMazeMetricManager : ActivityMetricManager
	{
		private readonly IntMetric _numTrunkFlexions = new IntMetric(MetricID.numTrunkFlexions);

		public BallMazeMetricManager(IPortalServiceValvotix portalService, IPlayHistoryManager manager) : base(ModuleType.BallMaze, portalService, manager)
		{
			AddChildMetric(_numTrunkFlexions);
		}

		public BallMazeMetricManager() : this(Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance)
		{
		}

		public void IncrementTrunkFlexions()
		{
			_numTrunkFlexions.Increment();
		}
	}
}
