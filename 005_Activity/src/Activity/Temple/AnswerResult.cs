/*
 * Classifies the outcome of one puzzle answer; the extension methods group outcomes, with Correct
 * and Solved counting as right and Solved and Failed ending the puzzle.
 */
namespace Activity.Temple
{
    public enum AnswerResult
    {
        Correct = 0,
        Incorrect = 1,
        Failed = 2, // Wrong solution and out of lives
        Solved = 3
    }
    
    public static class AnswerResultMethods
    {
        public static bool IsCorrect(this AnswerResult result) => result == AnswerResult.Correct || result == AnswerResult.Solved;
        public static bool IsFinished(this AnswerResult result) => result == AnswerResult.Solved || result == AnswerResult.Failed;
    }
}
