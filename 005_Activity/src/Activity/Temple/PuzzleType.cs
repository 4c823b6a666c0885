/*
 * Kinds of temple puzzle: sequence, odd one out, position, pattern.
 */
namespace Activity.Temple
{
    public enum PuzzleType
    {
        Sequence,
        OddOneOut,
        Position,
        Pattern
    }
}
