using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The platform a request comes from; Undefined is zero, the value of an unset field.
    /// </summary>
    [DataContract]
    public enum ValvotixPlatform
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Windows = 1,
        [EnumMember]
        Mac = 2,
        [EnumMember]
        IPad = 3,
        [EnumMember]
        Android = 4
    }
}
