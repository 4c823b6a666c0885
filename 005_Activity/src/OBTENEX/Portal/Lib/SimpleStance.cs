using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The portal's stance; only Standing and Sitting map to the game's own SimpleStance.
    /// </summary>
    [DataContract]
    public enum SimpleStance
    {
        [EnumMember]
        Standing = 0,
        [EnumMember]
        Sitting = 1
    }
}
