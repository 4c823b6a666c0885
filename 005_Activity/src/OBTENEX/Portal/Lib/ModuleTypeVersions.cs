using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// An activity and the version of its results, as the portal files them; numbers are part of the contract, so append new versions at the end.
    /// </summary>
    [DataContract]
    public enum ModuleTypeVersions
    {
        [EnumMember]
        HomeCycling_v1 = 0,
        [EnumMember]
        HomeSlalom_v1 = 1,
        [EnumMember]
        HomeRockClimb_v1 = 2,
        [EnumMember]
        HomeSitToStand_v1 = 3,
        [EnumMember]
        HomeQuestionaire_v1 = 4,
        [EnumMember]
        HomeBallMaze_v1 = 5,
        [EnumMember]
        HomeTemple_v1 = 6,
        [EnumMember]
        HomeRafting_v1 = 7,
        [EnumMember]
        HomeSlalom_v2 = 8,
        [EnumMember]
        HomeCycling_v2 = 9,
        [EnumMember]
        HomePickleball_v1 = 10,
        [EnumMember]
        HomePickleball_Volley_v1 = 11,
        [EnumMember]
        HomePickleball_Tournament_v1 = 12
    }
}
