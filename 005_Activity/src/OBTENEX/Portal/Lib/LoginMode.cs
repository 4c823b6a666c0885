using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// How an account signs in; CheckEmail lists the modes an address has.
    /// </summary>
    [DataContract]
    public enum LoginMode
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        EmailUsernamePassword = 1,
        [EnumMember]
        ApiToken = 2,
        [EnumMember]
        AppleSSO = 3,
        [EnumMember]
        GoogleSSO = 4,
        [EnumMember]
        MicrosoftSSO = 5,
        [EnumMember]
        FacebookSSO = 6,
        [EnumMember]
        BraleRix = 7
    }
}
