using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The state of a paid subscription at its store; None is zero, the value of an unset field.
    /// </summary>
    [DataContract]
    public enum PaidSubscriptionStatus
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Active = 1,
        [EnumMember]
        Cancelled = 2,
        [EnumMember]
        Expired = 3
    }
}
