/*
 * Which body side something applies to: none, one, or both.
 */
namespace General.Globals
{
    public enum Side
    {
        None,
        Left,
        Right,
        Both
    }
}
