/*
 * A running total of time for one category, grown by frame deltas passed to UpdateTimer.
 */
using System;
using General.Extensions;
using UnityEngine;

namespace General.Badges
{
    public class CategoryTimer
    {
        public BadgeCategory Category { get; }

        public TimeSpan TotalTime = TimeSpan.Zero;

        public CategoryTimer(BadgeCategory category)
        {
            Category = category;
        }

        public void UpdateTimer(float deltaTime)
        {
            TotalTime = TotalTime.AddSeconds(deltaTime);
        }
    }
}
