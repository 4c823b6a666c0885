/*
 * Holds one shared level object per activity and looks them up by module type. The list is filled
 * once, from this class's static constructor or from ActivityLevel's, whichever runs first. The
 * guard flag makes every later call return immediately.
 */
using System.Collections.Generic;
using System.Linq;
using General.Configuration;

namespace Activity.Configs
{
    public static class ActivityLevelList
    {
        public static IList<ActivityLevel> AllLevels { get; private set; } = new List<ActivityLevel>();

        /// <summary>
        /// Sub-module types are reduced to their main type first; with no match the result is null.
        /// </summary>
        public static ActivityLevel GetActivityLevelForModule(ModuleType type)
        {
            return AllLevels.FirstOrDefault(l => l.ModuleType == type.GetMainModuleType());
        }

        private static bool _validated;
        static ActivityLevelList()
        {
            InitAndValidate();
        }

        // Call this method to ensure that the static config is loaded
        public static void InitAndValidate()
        {
            if (_validated)
            {
                return;
            }

            // The flag is set before the adds so that a nested call made while these seven
            // instances are constructed returns instead of adding duplicates.
            _validated = true;
            //Add all activity levels                   do not remove this line
            AllLevels.Add(new CyclingActivityLevel());
            AllLevels.Add(new RockClimbActivityLevel());
            AllLevels.Add(new SlalomActivityLevel());
            AllLevels.Add(new BallMazeActivityLevel());
            AllLevels.Add(new RaftingActivityLevel());
            AllLevels.Add(new TempleActivityLevel());
            AllLevels.Add(new PickleballActivityLevel());
        }
    }
}
