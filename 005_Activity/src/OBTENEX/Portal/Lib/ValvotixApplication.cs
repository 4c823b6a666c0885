/*
 * Serialized application identifiers; only the first is numbered, so the rest take 1 to 10 by
 * position, and inserting a member renumbers every member after it.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    [DataContract]
    public enum ValvotixApplication
    {
        [EnumMember]
        JaltadorForWindows = 0,
        [EnumMember]
        JaltadorInRoom,
        [EnumMember]
        Portal,
        [EnumMember]
        PortalTelmeVia,
        [EnumMember]
        TelmeVia,
        [EnumMember]
        JinHome,
        [EnumMember]
        JobRunner,
        [EnumMember]
        ReportingService,
        [EnumMember]
        TelmeVia_SYRIVIO,
        [EnumMember]
        JaltadorMotion,
        [EnumMember]
        RemoteCareToday
    }
}
