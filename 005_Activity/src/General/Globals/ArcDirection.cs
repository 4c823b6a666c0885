/*
 * Which way to sweep an arc: none, shortest, clockwise or counterclockwise.
 */
namespace General.Globals
{
    public enum ArcDirection
    {
        None,
        Shortest,
        Clockwise,
        Counterclockwise
    }
}
