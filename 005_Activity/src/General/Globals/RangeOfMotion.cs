/*
 * Whether the user's range of motion is full or limited.
 */
namespace General.Globals
{
    public enum RangeOfMotion
    {
        Full,
        Limited
    }
}
