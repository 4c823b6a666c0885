/*
 * Temple turn directions, mixing the axes Z, X and negative X with Left, Right and Any.
 */
namespace Activity.Temple
{
    public enum TurnDirection
    {
        Z,
        X,
        Any,
        Left, 
        Right,
        NegativeX
    }
}
