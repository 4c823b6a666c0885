/*
 * Extension methods that classify module types and convert them to and from the portal library's
 * versioned module type enum. IsActivity separates activities from None, SitToStand and
 * Questionnaire. GetMainModuleType folds the two pickleball variants into Pickleball. ToWcf and
 * FromWcf translate in each direction, but they are not exact inverses. FromWcf accepts both v1
 * and v2 for slalom and cycling, while ToWcf sends only v2 for them. An unmapped value becomes
 * None in FromWcf but throws in ToWcf.
 */
using System;
using UnityEngine;

namespace General.Configuration
{
    public static class ModuleTypeHelper
    {
        /// <summary>
        /// Returns false for None, SitToStand and Questionnaire, and true for every other listed
        /// type, including all three pickleball variants.
        /// </summary>
        public static bool IsActivity(this ModuleType type)
        {
            switch (type)
            {
                case ModuleType.None:
                    return false;
                case ModuleType.BallMaze:
                    return true;
                case ModuleType.SitToStand:
                    return false;
                case ModuleType.Slalom:
                    return true;
                case ModuleType.RockClimb:
                    return true;
                case ModuleType.Diving:
                    return true;
                case ModuleType.Cycling:
                    return true;
                case ModuleType.Rafting:
                    return true;
                case ModuleType.Temple:
                    return true;
                case ModuleType.Questionnaire:
                    return false;
                case ModuleType.Pickleball:
                    return true;
                case ModuleType.Pickleball_Volley:
                    return true;
                case ModuleType.Pickleball_Leaderboard:
                    return true;
                // A type missing from this switch logs a warning and still counts as an activity,
                // so no exception is thrown here.
                default:
                    Debug.LogWarningFormat("Undefined for {0}", type);
                    return true;
            }
        }

        /// <summary>
        /// Only the volley and leaderboard variants are remapped. Every other type, including
        /// Pickleball itself and None, is returned unchanged.
        /// </summary>
        public static ModuleType GetMainModuleType(this ModuleType type)
        {
            if (type == ModuleType.Pickleball_Volley
                || type == ModuleType.Pickleball_Leaderboard)
            {
                return ModuleType.Pickleball; 
            }

            return type;
        }
        
        /// <summary>
        /// The return type is nullable so that None can map to no portal value while every other
        /// listed type maps to exactly one versioned value.
        /// </summary>
        public static OBTENEX.Portal.Lib.ModuleTypeVersions? ToWcf(this General.Configuration.ModuleType type)
        {
            switch (type)
            {
                // None has no portal counterpart, so callers receive null here rather than an
                // exception.
                case General.Configuration.ModuleType.None:
                    return null;
                case General.Configuration.ModuleType.SitToStand:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeSitToStand_v1;
                case General.Configuration.ModuleType.Slalom:
                    // Slalom and Cycling are sent as their v2 values, and every other type is sent
                    // as v1.
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeSlalom_v2;
                case General.Configuration.ModuleType.RockClimb:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeRockClimb_v1;
                case General.Configuration.ModuleType.Cycling:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeCycling_v2;
                case General.Configuration.ModuleType.BallMaze:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeBallMaze_v1;
                case General.Configuration.ModuleType.Temple:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeTemple_v1;
                case General.Configuration.ModuleType.Rafting:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeRafting_v1;
                case General.Configuration.ModuleType.Pickleball:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_v1;
                case General.Configuration.ModuleType.Pickleball_Volley:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_Volley_v1;
                case General.Configuration.ModuleType.Pickleball_Leaderboard:
                    // The leaderboard variant maps to the tournament version, and FromWcf maps the
                    // tournament version back to Pickleball_Leaderboard, so this pair round-trips.
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_Tournament_v1;
                case General.Configuration.ModuleType.Questionnaire:
                    return OBTENEX.Portal.Lib.ModuleTypeVersions.HomeQuestionaire_v1;
                default:
                    // A type not listed above throws ArgumentOutOfRangeException, whereas
                    // IsActivity only logs a warning for an unlisted type.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Unlike the other methods here this is not an extension method, so it is called as
        /// ModuleTypeHelper.FromWcf(value).
        /// </summary>
        public static General.Configuration.ModuleType FromWcf(OBTENEX.Portal.Lib.ModuleTypeVersions wcfType)
        {
            // Both versions of slalom and cycling map to one local type, so HomeSlalom_v1 and
            // HomeSlalom_v2 both give Slalom. Any portal value not listed yields None instead of
            // throwing.
            return wcfType switch
            {
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeCycling_v1 => General.Configuration.ModuleType.Cycling,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeSlalom_v1 => General.Configuration.ModuleType.Slalom,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeRockClimb_v1 => General.Configuration.ModuleType.RockClimb,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeSitToStand_v1 => General.Configuration.ModuleType.SitToStand,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeQuestionaire_v1 => General.Configuration.ModuleType.Questionnaire,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeBallMaze_v1 => General.Configuration.ModuleType.BallMaze,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeTemple_v1 => General.Configuration.ModuleType.Temple,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeRafting_v1 => General.Configuration.ModuleType.Rafting,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeSlalom_v2 => General.Configuration.ModuleType.Slalom,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomeCycling_v2 => General.Configuration.ModuleType.Cycling,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_v1 => General.Configuration.ModuleType.Pickleball,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_Volley_v1 => General.Configuration.ModuleType.Pickleball_Volley,
                OBTENEX.Portal.Lib.ModuleTypeVersions.HomePickleball_Tournament_v1 => General.Configuration.ModuleType.Pickleball_Leaderboard,
                _ => General.Configuration.ModuleType.None,
            };
        }
    }
}
