/*
 * Turns cycling events into timed encouragement messages: a streak of successful passes, distance
 * cycled past a threshold, and a battery charge nearing full. Each message kind has its own ID, so
 * it can be replaced or removed. Pass streaks also expire through a countdown advanced in Update,
 * and a cooldown flag suppresses battery messages.
 */
using Activity.General;
using General.Extensions;
using UI.InGameUI;
using UnityEngine;

namespace Activity.Cycling.Controllers
{
    public class CyclingMessageManager : TimerMessageManager
    {
        public CyclingMessageManager(BaseActivityController context, ActivityTimer activityTimer) : base(context, activityTimer) {}

        /// <summary>
        /// Count of consecutive successful passes, reset by a failure or when the streak timer runs
        /// out.
        /// </summary>
        int _passesInARow = 0;
        const float PassStreakTimeout = 7;
        float _passStreakTimer = 0;
        const string PassStreakID = "PassStreak";
        const int PassStreakTrigger = 5;
        
        public void RegisterPassResult(bool success)
        {
            if (success)
            {
                _passesInARow++;
                _passStreakTimer = PassStreakTimeout;
                // From the fifth pass onwards, each success re-adds the message with the current
                // count, so the seventh in a row shows 7.
                if (_passesInARow >= PassStreakTrigger)
                {
                    AddEncouragementMessage
                    (
                        new EncouragementMessage(PassStreakID, string.Format(GetKeyForID(PassStreakID).GetLocalizedText(), _passesInARow), 3, System.TimeSpan.FromSeconds(PassStreakTimeout), null
                    ));
                }
            }
            else
            {
                // A failed pass ends the streak and removes its message at once.
                _passesInARow = 0;
                _passStreakTimer = 0;
                RemoveEncouragementMessage(PassStreakID);
            }
        }

        const string CycleDistID = "CycleDist";
        float _cycleDistance = 0;
        const float CycleDistanceTimeout = 15;
        const float CyclingDistanceTrigger = 1.5f;

        /// <summary>
        /// Divides by the metres in a mile, so the input is treated as metres: 3218.688 gives 2
        /// miles.
        /// </summary>
        public float DistInMiles => _cycleDistance / 1609.344f; 
        
        public void RegisterDistanceCycled(float distCycled)
        {
            _cycleDistance = distCycled;
            // The test is strictly greater, so exactly 1.5 miles (2414.016 m) shows nothing; above
            // that, the message is re-added on every report.
            if (DistInMiles > CyclingDistanceTrigger)
            {
                AddEncouragementMessage
                (
                    new EncouragementMessage(CycleDistID, string.Format(GetKeyForID(CycleDistID).GetLocalizedText(), DistInMiles), 5, System.TimeSpan.FromSeconds(CycleDistanceTimeout), null
                ));
            }
        }

        bool _isInCooldown = false;
        
        const string BatteryChargeID = "CycleBattery";
        float _batteryCharge = 0;
        const float CycleBatteryTimeout = 5;
        const float BatteryChargeTrigger = 0.75f;
        const float BatteryChargeMaxTrigger = 0.9f;

        public void RegisterBatteryCharge(float batteryCharge)
        {
            _batteryCharge = batteryCharge;
            // During cooldown the charge is still recorded, but no message is added or removed.
            if (_isInCooldown) return;

            // Shown only strictly between 75% and 90%; a charge of exactly 0.9 matches neither
            // branch.
            if (_batteryCharge > BatteryChargeTrigger && _batteryCharge < BatteryChargeMaxTrigger)
            {
                AddEncouragementMessage
                (
                    new EncouragementMessage(BatteryChargeID, GetKeyForID(BatteryChargeID).GetLocalizedText(), 2, System.TimeSpan.FromSeconds(CycleBatteryTimeout), null
                ));
            }

            if (_batteryCharge > BatteryChargeMaxTrigger)
            {
                RemoveEncouragementMessage(BatteryChargeID);
            }
        }

        public void SetIsInCooldown(bool isInCooldown)
        {
            _isInCooldown = isInCooldown;
            // Entering cooldown removes any battery message already showing.
            if (isInCooldown)
            {
                RemoveEncouragementMessage(BatteryChargeID);
            }
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            UpdateStreakTimers(deltaTime);
        }

        void UpdateStreakTimers(float deltaTime)
        {
            // Runs only while a streak is live; once the countdown crosses zero the count resets,
            // so the next streak starts again at 1.
            if (_passStreakTimer > 0)
            {
                _passStreakTimer -= Time.deltaTime;
                if (_passStreakTimer <= 0)
                {
                    _passesInARow = 0;
                }
            }
        }
    }
}
