/*
 * Turns rock-climbing events into timed encouragement messages for a streak of successful ledge
 * climbs, a finished rock shower and the distance climbed. Callers report events through the
 * Register methods. Update runs the base timer update first, then counts down the ledge streak
 * window. Messages are held back while IsInRockShower is set.
 */
using System;
using Activity.General;
using General.Extensions;
using GlobalBehaviours;
using UI.InGameUI;

namespace Activity.RockClimb
{
    public class RockClimbMessageManager : TimerMessageManager
    {
        /// <summary>
        /// Counts successful ledge climbs since the last failure or the last time the streak window
        /// ran out.
        /// </summary>
        private int _ledgesInARow;

        private const float LedgeStreakTimeout = 7;
        private float _ledgeStreakTimer;
        private const string LedgeStreakID = "LedgeStreak";
        private const int LedgeStreakTrigger = 8;

        private const string RockShowerID = "RockShower";
        private const float RockShowerTimeout = 3;

        private const string ClimbDistID = "ClimbDist";
        private float _climbDistance;
        private const float ClimbDistanceTimeout = 15;
        private const int ClimbDistanceTrigger = 500;

        public bool IsInRockShower = false;

        public RockClimbMessageManager(BaseActivityController context, ActivityTimer activityTimer) : base(context, activityTimer)
        {
        }

        /// <summary>
        /// Scales by 3.28 (metres to feet), so 200 gives 656.
        /// </summary>
        private float DistInFeet => _climbDistance * 3.28f;
        
        protected override bool CanShowEncouragementMessage => !IsInRockShower;
        
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            UpdateStreakTimers(deltaTime);
        }


        private void UpdateStreakTimers(float deltaTime)
        {
            // Only a running countdown is decremented, so an expired streak is not reset again
            // every frame.
            if (_ledgeStreakTimer > 0)
            {
                _ledgeStreakTimer -= UnityEngine.Time.deltaTime;
                if (_ledgeStreakTimer <= 0)
                {
                    _ledgesInARow = 0;
                }
            }
        }

        public void RegisterLedgeClimbResult(bool success)
        {
            if (success)
            {
                _ledgesInARow++;
                // Each success restarts the 7 second window, so the streak lasts as long as
                // successes keep coming within it.
                _ledgeStreakTimer = LedgeStreakTimeout;
                // From the eighth success on, each further success adds the streak message again
                // under the same ID.
                if (_ledgesInARow >= LedgeStreakTrigger)
                {
                    AddEncouragementMessage(new EncouragementMessage(LedgeStreakID, 
                        GetKeyForID(LedgeStreakID).GetLocalizedText(), 2, 
                        TimeSpan.FromSeconds(LedgeStreakTimeout)));
                }
            }
            else
            {
                _ledgesInARow = 0;
                _ledgeStreakTimer = 0;
                // A failure clears the streak and removes any streak message still queued or
                // showing.
                RemoveEncouragementMessage(LedgeStreakID);
            }
        }

        public void RegisterRockShowerComplete()
        {
            AddEncouragementMessage(new EncouragementMessage(RockShowerID,
                GetKeyForID(RockShowerID).GetLocalizedText(), 2, 
                TimeSpan.FromSeconds(RockShowerTimeout)));
        }

        public void RegisterDistanceClimbed(float distClimbed)
        {
            _climbDistance = distClimbed;
            // Only distances above 500 ft trigger the message; 153 gives 501.84 ft, and the
            // localized text is formatted with that feet value.
            if (DistInFeet > ClimbDistanceTrigger)
            {
                AddEncouragementMessage(new EncouragementMessage(ClimbDistID,
                    String.Format(GetKeyForID(ClimbDistID).GetLocalizedText(), DistInFeet), 5, 
                    TimeSpan.FromSeconds(ClimbDistanceTimeout)));
            }
        }
    }
}
