/*
 * Coarse stance choice: standing, sitting or arms.
 */
namespace General.Globals
{
    public enum SimpleStance
    {
        Standing,
        Sitting,
        Arms
    }
}
