/*
 * Adds Temple-specific messages on top of the timer-based message manager. A puzzle-solved message
 * can be shown at once. A pause flag blocks both timer and encouragement messages during the
 * escape sequence. Separate counters track streaks of squats and dodges. Reaching a streak
 * threshold queues an encouragement message, and a failure or an expired timeout resets the
 * streak.
 */
using System;
using Activity.General;
using Activity.SlalomEasy;
using General.Extensions;
using UI.InGameUI;
using UnityEngine;

namespace Activity.Temple {
    public class TempleMessageManager : TimerMessageManager {
        public TempleMessageManager(BaseActivityController context, ActivityTimer activityTimer)
            : base(context, activityTimer) {
        }

        private int _squatsInARow;
        private const float SquatStreakTimeout = 10f;
        private float _squatStreakTimer;
        /// <summary>
        /// The same ID is used to add and remove the message, so a failed squat can withdraw a
        /// streak message that is still pending.
        /// </summary>
        private const string SquatStreakID = "SquatStreak";
        private const int SquatStreakTrigger = 3;

        private int _dodgesInARow;
        private const float DodgeStreakTimeout = 7f;
        private float _dodgeStreakTimer;
        private const string DodgeStreakID = "DodgeStreak";
        private const int DodgeStreakTrigger = 10;

        private const string PuzzleSolvedKey = "Temple/PuzzleSolved";

        private bool _pauseMessages;

        /// <summary>
        /// While paused, the base class is told not to show its timer and encouragement messages,
        /// but ShowMessageImmediately still works.
        /// </summary>
        protected override bool CanShowTimerMessages => !_pauseMessages;
        protected override bool CanShowEncouragementMessage => !_pauseMessages;

        public void ShowPuzzleSolvedMessage() {
            var inGameMessage = new InGameMessage(PuzzleSolvedKey.GetLocalizedText(), false, false, 5f);
            ShowMessageImmediately(inGameMessage);
        }

        public void SetMessagesPaused(bool paused) {
            _pauseMessages = paused;
        }

        /// <summary>
        /// Each timer counts down while it is positive. The step it reaches zero, its streak count
        /// is reset. Example: one successful squat sets 10 seconds, and with no further success in
        /// that time, _squatsInARow drops back to 0.
        /// </summary>
        private void UpdateStreakTimers(float deltaTime) {
            if (_squatStreakTimer > 0) {
                _squatStreakTimer -= Time.deltaTime;
                if (_squatStreakTimer <= 0) {
                    _squatsInARow = 0;
                }
            }

            if (_dodgeStreakTimer > 0) {
                _dodgeStreakTimer -= Time.deltaTime;
                if (_dodgeStreakTimer <= 0) {
                    _dodgesInARow = 0;
                }
            }
        }

        /// <summary>
        /// Every success refreshes the 10-second window. The third success in a row and each one
        /// after it adds a message with the current count formatted into the localized text.
        /// </summary>
        public void RegisterSquatResult(bool success) {
            if (success) {
                _squatsInARow++;
                _squatStreakTimer = SquatStreakTimeout;
                if (_squatsInARow >= SquatStreakTrigger) {
                    AddEncouragementMessage(new EncouragementMessage(SquatStreakID, string.Format(GetKeyForID(SquatStreakID).GetLocalizedText(), _squatsInARow), 5, TimeSpan.FromSeconds(10)));
                }
            } else {
                // A failure ends the streak at once, stops its timer and removes any queued streak
                // message.
                _squatsInARow = 0;
                _squatStreakTimer = 0;
                RemoveEncouragementMessage(SquatStreakID);
            }
        }

        public void RegisterDodgeResult(bool success) {
            if (success) {
                _dodgesInARow++;
                _dodgeStreakTimer = DodgeStreakTimeout;
                // A dodge streak needs 10 successes in a row, and each one after that adds a
                // message again. Unlike the squat message, this text has no count in it.
                if (_dodgesInARow >= DodgeStreakTrigger) {
                    AddEncouragementMessage(new EncouragementMessage(DodgeStreakID, GetKeyForID(DodgeStreakID).GetLocalizedText(), 3, TimeSpan.FromSeconds(7)));
                }
            } else {
                _dodgesInARow = 0;
                _dodgeStreakTimer = 0;
                RemoveEncouragementMessage(DodgeStreakID);
            }
        }
    }
}
