/*
 * How often assessments repeat; None is 3, not 0.
 */
namespace General.Configuration
{
    public enum AssessmentFrequency
    {
        EveryTwoWeeks = 0,
        Monthly = 1,
        EveryTwoMonths = 2,
        None = 3
    }
}
