/*
 * Gives the shared metric manager an assessment rule for which results count: finished results are
 * valid and partial ones are not. The constructor only passes its three arguments to the base.
 */
using System;
using General.Configuration;
using General.PlayHistory;
using Metrics;
using WCF;

namespace Assessment
{
    public class AssessmentMetricManager : MetricManager
    {
        public AssessmentMetricManager(ModuleType moduleType, IPortalServiceValvotix portalService,
            PlayHistoryManager manager) : base(moduleType, portalService, manager)
        {
        }

        protected override bool IsResultValid(ResultType type)
        {
            switch (type)
            {
                case ResultType.IsFinished:
                    return true;
                case ResultType.IsPartial:
                    return false;
                default:
                    // Any result type other than these two throws, rather than being quietly
                    // treated as valid or invalid.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
