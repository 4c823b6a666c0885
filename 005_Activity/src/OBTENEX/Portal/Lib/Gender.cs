/*
 * Serialized gender: male, female or other, numbered from 0.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    [DataContract]
    public enum Gender
    {
        [EnumMember]
        Male,
        [EnumMember]
        Female,
        [EnumMember]
        Other
    }
}
