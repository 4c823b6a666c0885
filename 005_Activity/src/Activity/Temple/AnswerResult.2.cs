/*
 * Outcome of a temple puzzle answer: correct, incorrect, failed or solved.
 */
namespace Activity.Temple
{
    public enum AnswerResult
    {
        Correct,
        Incorrect,
        Failed,
        Solved
    }
}
