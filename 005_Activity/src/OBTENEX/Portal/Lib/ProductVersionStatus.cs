using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// How the portal rates the version a request carries; only the two Valid values let the game run on.
    /// </summary>
    [DataContract]
    public enum ProductVersionStatus
    {
        [EnumMember]
        Valid = 0,
        [EnumMember]
        ValidButMoreRecentExists = 1,
        [EnumMember]
        Invalid = 2
    }
}
