using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// Where a paid subscription was bought: Stripe on Windows, the device's store elsewhere.
    /// </summary>
    [DataContract]
    public enum PaidSubscriptionStore
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Stripe = 1,
        [EnumMember]
        Apple = 2,
        [EnumMember]
        Google = 3
    }
}
