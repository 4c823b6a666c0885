using System.Collections.Generic;

namespace Activity.Temple
{
    /// <summary>
    /// Named difficulty steps and the 0-1 modifier each stands for; the generators lerp their
    /// spacing by the modifier, and TempleObstacleGenerator starts at Medium until the level sets
    /// its own.
    /// </summary>
    public static class TempleDifficulty
    {
        public enum Difficulty
        {
            Easy,
            Medium,
            Hard
        }

        public static readonly IReadOnlyDictionary<Difficulty, float> DifficultyModifiers =
            new Dictionary<Difficulty, float>
            {
                { Difficulty.Easy, 0f },
                { Difficulty.Medium, 0.5f },
                { Difficulty.Hard, 1f },
            };
    }
}
