/*
 * Turns collection results into streak encouragement messages. Fish successes count up, a
 * six-second window is set on each hit, and from the third in a row a localized message showing
 * the count is added. Doubles need six successes in a row and have no window. A failure zeroes its
 * counter and removes its message.
 */
using System;
using General.Extensions;
using UI.InGameUI;
using UnityEngine;

namespace Activity.Rafting
{
    public class RaftingMessageManager : TimerMessageManager
    {
        private int _fishInARow;
        private const float FishStreakTimeout = 6f;
        private float _fishStreakTimer;
        private const string FishStreakID = "FishStreak";
        private const int FishStreakTrigger = 3;

        private int _doublesInARow;
        private const string DoublesStreakID = "DoublesStreak";
        private const int DoublesStreakTrigger = 6;
        private const float DoublesMessageTimeout = 3f;


        public RaftingMessageManager(BaseActivityController context, Activity.General.ActivityTimer activityTimer) : base(context, activityTimer)
        {
        }

        private void UpdateStreakTimers(float deltaTime)
        {
            if (_fishStreakTimer > 0)
            {
                _fishStreakTimer -=  Time.deltaTime;
                if (_fishStreakTimer <= 0)
                {
                    _fishInARow = 0;
                }
            }
        }

        public void RegisterFishResult(bool success)
        {
            if (success)
            {
                _fishInARow++;
                // Each success restarts the window at 6 seconds rather than extending it.
                _fishStreakTimer = FishStreakTimeout;

                // With the trigger at 3, the third, fourth and later successes each add a message
                // formatted with the current count, such as 3 and then 4.
                if (_fishInARow >= FishStreakTrigger)
                {
                    AddEncouragementMessage(new EncouragementMessage(FishStreakID,
                            string.Format(GetKeyForID(FishStreakID).GetLocalizedText(), _fishInARow), 5,
                        TimeSpan.FromSeconds(FishStreakTimeout)));
                }
            }
            else
            {
                _fishInARow = 0;
                _fishStreakTimer = 0;
                RemoveEncouragementMessage(FishStreakID);
            }
        }
        
        public void RegisterDoublesResult(bool success)
        {
            if (success)
            {
                _doublesInARow++;

                // From the sixth success on, every further success adds the message again until a
                // failure resets the count.
                if (_doublesInARow >= DoublesStreakTrigger)
                {
                    AddEncouragementMessage(new EncouragementMessage(DoublesStreakID,
                            GetKeyForID(DoublesStreakID).GetLocalizedText(), 3,
                        TimeSpan.FromSeconds(DoublesMessageTimeout)));
                }
            }
            else
            {
                _doublesInARow = 0;
                RemoveEncouragementMessage(DoublesStreakID);
            }
        }
    }
}
