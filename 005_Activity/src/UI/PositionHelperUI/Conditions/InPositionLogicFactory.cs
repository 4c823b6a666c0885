/*
 * Maps a scene name to the position logic for that scene. Names that are not listed, including
 * null, fall back to DefaultInPositionLogic.
 */
using General.Globals;
using InputValvotix.MoveNet;
using JetBrains.Annotations;

namespace UI.PositionHelperUI.Conditions
{
    public static class InPositionLogicFactory
    {
        public static InPositionLogic Create(string sceneName, SimpleStance stance, bool isLaptop)
        {
            // Matching is exact and case-sensitive.
            return sceneName switch
            {
                "BallMazeScene" => new HipsRequiredInPositionLogic(stance, isLaptop),
                "CyclingScene" => new KneesRequiredInPositionLogic(stance, isLaptop),
                "FirstTimeAssessment" => new SitToStandInPositionLogic(stance, isLaptop),
                _ => new DefaultInPositionLogic(stance, isLaptop),
            };
        }
    }
}
