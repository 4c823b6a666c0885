using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The portal's range of motion for one body side.
    /// </summary>
    [DataContract]
    public enum SimpleRangeOfMotion
    {
        [EnumMember]
        Full = 0,
        [EnumMember]
        Limited = 1
    }
}
