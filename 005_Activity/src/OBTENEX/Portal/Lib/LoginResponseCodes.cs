using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The sign-in result the portal gives beside Success and ErrorCode.
    /// </summary>
    [DataContract]
    public enum LoginResponseCodes
    {
        [EnumMember]
        Success = 0,
        [EnumMember]
        Error = 1,
        [EnumMember]
        InvalidUsernamePassword = 2,
        [EnumMember]
        UserDeleted = 3,
        [EnumMember]
        Maintenance = 4,
        [EnumMember]
        AsyncTokenNotFound = 5
    }
}
