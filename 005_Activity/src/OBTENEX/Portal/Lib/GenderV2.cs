/*
 * Serialized gender with None as 0, which shifts Male, Female and Other up by one from Gender.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    [DataContract]
    public enum GenderV2
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Male = 1,
        [EnumMember]
        Female = 2,
        [EnumMember]
        Other = 3
    }
}
