using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// The portal's playing side; the game's Side maps to it one to one (SideExtensions).
    /// </summary>
    [DataContract]
    public enum SimpleSide
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Left = 1,
        [EnumMember]
        Right = 2,
        [EnumMember]
        Both = 3
    }
}
