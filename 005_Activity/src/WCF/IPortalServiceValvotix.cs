namespace WCF
{
    /// <summary>
    /// The part of the portal service that the metric managers hand their results to.
    /// </summary>
    public interface IPortalServiceValvotix
    {
        void QueueResult(Jaltador.Serializable.HomeResult result);
    }
}
