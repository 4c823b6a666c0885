using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// Whether a paid subscription renews at its renewal date; None is zero.
    /// </summary>
    [DataContract]
    public enum PaidSubscriptionRenewalStatus
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        WillRenew = 1,
        [EnumMember]
        WillNotRenew = 2
    }
}
