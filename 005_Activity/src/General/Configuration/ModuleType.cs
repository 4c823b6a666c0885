/*
 * Serializable module identifiers with fixed, non-sequential numbers, so stored values stay stable
 * if members are reordered.
 */
using System;

namespace General.Configuration
{
    [Serializable]
    public enum ModuleType
    {
        None = 0,
        BallMaze = 5000,
        Cycling = 25000,
        Diving = 24000,
        Rafting = 25500,
        Questionnaire = 26000,
        RockClimb = 23000,
        Pickleball = 28000,
        /// <summary>
        /// Pickleball variants sit 10 apart, above Pickleball's 28000.
        /// </summary>
        Pickleball_Volley = 28010,
        Pickleball_Leaderboard = 28020,
        SitToStand = 10000,
        Slalom = 20000,
        Temple = 27000
    }
}
