/*
 * Holds one mountain's state and data together with two time spans. The constructor sets all three
 * once, and they are exposed only through get-only properties.
 */
using System;
using General.Mountains;

namespace Activity.General.EndOfGameUI
{
    public class EndOfGameMountainInfo
    {
        public MountainStateAndData Mountain { get; }
        public TimeSpan StartTime { get; }
        public TimeSpan RemainingTime { get; }

        public EndOfGameMountainInfo(MountainStateAndData mountain, TimeSpan startTime, TimeSpan remainingTime)
        {
            Mountain = mountain;
            StartTime = startTime;
            RemainingTime = remainingTime;
        }
    }
}
