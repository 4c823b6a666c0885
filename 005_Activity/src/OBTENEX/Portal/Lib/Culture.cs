/*
 * Serialized culture codes en, fr and pt, numbered 0 to 2.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    [DataContract]
    public enum Culture
    {
        [EnumMember]
        en,
        [EnumMember]
        fr,
        [EnumMember]
        pt
    }

}
