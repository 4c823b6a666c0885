/*
 * Maps the portal library's assessment frequency onto the local enum value of the same name
 * through an extension method, with one case for each of the four values.
 */
using System;

namespace General.Configuration
{
    public static class AssessmentFrequencyHelper
    {
        public static AssessmentFrequency ToUnity(this OBTENEX.Portal.Lib.AssessmentFrequency frequency)
        {
            // A portal value outside the four listed cases throws ArgumentOutOfRangeException; it
            // does not fall back to None.
            return frequency switch
            {
                OBTENEX.Portal.Lib.AssessmentFrequency.EveryTwoWeeks => AssessmentFrequency.EveryTwoWeeks,
                OBTENEX.Portal.Lib.AssessmentFrequency.Monthly => AssessmentFrequency.Monthly,
                OBTENEX.Portal.Lib.AssessmentFrequency.EveryTwoMonths => AssessmentFrequency.EveryTwoMonths,
                OBTENEX.Portal.Lib.AssessmentFrequency.None => AssessmentFrequency.None,
                _ => throw new ArgumentOutOfRangeException(nameof(frequency), frequency, null)
            };
        }
    }
}
