/*
 * Play-history calendar span: a month or a year.
 */
namespace General.PlayHistory
{
    public enum CalendarRange
    {
        Month,
        Year
    }
}
