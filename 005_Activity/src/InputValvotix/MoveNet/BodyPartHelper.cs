/*
 * Static lookup tables for the 17 pose key points: key point name strings mapped to BodyPart
 * values, a list of every BodyPart, and each part's left/right counterpart.
 */
using System.Collections.Generic;

namespace InputValvotix.MoveNet
{
    /// <summary>
    /// Lookup tables for the body parts representing the different key points of the models pose estimation.
    /// </summary>
    public static class BodyPartHelper
    {
        /// <summary>
        /// Matches the number of entries in EnumMapper and MirroredPart.
        /// </summary>
        public const int NumBodyParts = 17;

        /// <summary>
        /// Keyed by the name strings carried in each key point; KeyPoint.BodyPart indexes this map,
        /// so a name not listed here throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, BodyPart> EnumMapper = new Dictionary<string, BodyPart>
        {
            { "nose", BodyPart.Nose },
            { "left_eye", BodyPart.EyeLeft },
            { "right_eye", BodyPart.EyeRight },
            { "left_ear", BodyPart.EarLeft },
            { "right_ear", BodyPart.EarRight },
            { "left_shoulder", BodyPart.ShoulderLeft },
            { "right_shoulder", BodyPart.ShoulderRight },
            { "left_elbow", BodyPart.ElbowLeft },
            { "right_elbow", BodyPart.ElbowRight },
            { "left_wrist", BodyPart.WristLeft },
            { "right_wrist", BodyPart.WristRight },
            { "left_hip", BodyPart.HipLeft },
            { "right_hip", BodyPart.HipRight },
            { "left_knee", BodyPart.KneeLeft },
            { "right_knee", BodyPart.KneeRight },
            { "left_ankle", BodyPart.AnkleLeft },
            { "right_ankle", BodyPart.AnkleRight }
        };

        /// <summary>
        /// Built once from Enum.GetValues, so it holds every BodyPart value sorted by value;
        /// callers iterate it to visit all parts.
        /// </summary>
        public static readonly List<BodyPart> BodyPartList = new List<BodyPart>((BodyPart[])System.Enum.GetValues(typeof(BodyPart)));

        /// <summary>
        /// Swaps each left part for its right counterpart and vice versa, with the nose mapping to
        /// itself, so applying the map twice gives back the original part.
        /// </summary>
        public static readonly Dictionary<BodyPart, BodyPart> MirroredPart = new Dictionary<BodyPart, BodyPart>
        {
            { BodyPart.Nose, BodyPart.Nose },
            { BodyPart.EyeLeft, BodyPart.EyeRight },
            { BodyPart.EyeRight, BodyPart.EyeLeft },
            { BodyPart.EarLeft, BodyPart.EarRight },
            { BodyPart.EarRight, BodyPart.EarLeft },
            { BodyPart.ShoulderLeft, BodyPart.ShoulderRight },
            { BodyPart.ShoulderRight, BodyPart.ShoulderLeft },
            { BodyPart.ElbowLeft, BodyPart.ElbowRight },
            { BodyPart.ElbowRight, BodyPart.ElbowLeft },
            { BodyPart.WristLeft, BodyPart.WristRight },
            { BodyPart.WristRight, BodyPart.WristLeft },
            { BodyPart.HipLeft, BodyPart.HipRight },
            { BodyPart.HipRight, BodyPart.HipLeft },
            { BodyPart.KneeLeft, BodyPart.KneeRight },
            { BodyPart.KneeRight, BodyPart.KneeLeft },
            { BodyPart.AnkleLeft, BodyPart.AnkleRight },
            { BodyPart.AnkleRight, BodyPart.AnkleLeft }
        };
    }
}
