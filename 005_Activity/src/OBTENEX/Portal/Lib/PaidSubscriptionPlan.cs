using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The billing period of a paid subscription; None is zero, the value of an unset field.
    /// </summary>
    [DataContract]
    public enum PaidSubscriptionPlan
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Monthly = 1,
        [EnumMember]
        Annual = 2
    }
}
