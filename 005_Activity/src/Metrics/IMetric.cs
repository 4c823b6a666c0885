using OBTENEX.Portal.Contract.WCFModels;

namespace Metrics
{
    /// <summary>
    /// A named metric whose value is kept as invariant-culture text.
    /// </summary>
    public interface IMetric
    {
        MetricID Name { get; }

        MetricUnit Unit { get; }

        string Value { get; }

        WCFMetric ToWCF();
    }
}
