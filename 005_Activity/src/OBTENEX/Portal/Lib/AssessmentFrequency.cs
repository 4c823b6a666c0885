/*
 * Serialized assessment frequency with the same names and values as
 * General.Configuration.AssessmentFrequency, None being 3.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    [DataContract]
    public enum AssessmentFrequency
    {
        [EnumMember]
        EveryTwoWeeks = 0,
        [EnumMember]
        Monthly = 1,
        [EnumMember]
        EveryTwoMonths = 2,
        [EnumMember]
        None = 3
    }
}
