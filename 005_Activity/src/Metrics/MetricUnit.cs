namespace Metrics
{
    /// <summary>
    /// The unit a metric's value is kept in; MetricUnitHelper maps each to the portal's text.
    /// </summary>
    public enum MetricUnit
    {
        None,
        Degrees,
        Time,
        Meters,
        MetersPerSec,
        Percent,
        PercentMax1,
        Sets
    }
}
