/*
 * Keeps three success streaks: weight shifts, squats and dodges. Each success adds to its count
 * and restarts its timeout. Once the count reaches its trigger, every further success posts an
 * encouragement message. A failure clears the count and timer and removes that message. Update
 * counts the timers down, and a streak resets when its timer runs out.
 */
using System;
using UI.InGameUI;
using General.Extensions;

namespace Activity.SlalomEasy
{
	public class SlalomMessageManager : TimerMessageManager
	{
		public SlalomMessageManager(BaseActivityController context, Activity.General.ActivityTimer activityTimer) : base(context, activityTimer) { }

        #region Weight Shift Messages

        private int _shiftsInARow;
		/// <summary>
		/// Seconds allowed between successful shifts before the streak resets.
		/// </summary>
		private const float ShiftStreakTimeout = 7;
		private float _shiftStreakTimer;
		private const string ShiftStreakID = "ShiftStreak";
		/// <summary>
		/// The sixth shift in a row, and each one after it, adds the shift message.
		/// </summary>
		private const int ShiftStreakTrigger = 6;

		#endregion

		#region Squat Messages

		private int _squatsInARow;
		private const float SquatStreakTimeout = 10;
		private float _squatStreakTimer;
		private const string SquatStreakID = "SquatStreak";
		/// <summary>
		/// The squat streak needs 3 successes, each within 10 seconds of the previous one.
		/// </summary>
		private const int SquatStreakTrigger = 3;

		#endregion

		#region Dodge Messages

		private int _dodgesInARow;
		private const float DodgeStreakTimeout = 7;
		private float _dodgeStreakTimer;
		private const string DodgeStreakID = "DodgeStreak";
        private const int DodgeStreakTrigger = 10;

        #endregion

        #region Overrides

        public override void Update(float deltaTime)
        {
			base.Update(deltaTime);

			UpdateStreakTimers(deltaTime);
		}

		#endregion

		#region Helpers

		private void UpdateStreakTimers(float deltaTime)
		{
			// Timers count down with UnityEngine.Time.deltaTime. A timer is only decremented while
			// above 0, so after a failure sets it to 0 it stays idle.
			if (_squatStreakTimer > 0)
			{
				_squatStreakTimer -= UnityEngine.Time.deltaTime;
				if (_squatStreakTimer <= 0) _squatsInARow = 0;
			}

			if (_dodgeStreakTimer > 0)
			{
				_dodgeStreakTimer -= UnityEngine.Time.deltaTime;
				if (_dodgeStreakTimer <= 0) _dodgesInARow = 0;
			}

			if (_shiftStreakTimer > 0)
			{
				_shiftStreakTimer -= UnityEngine.Time.deltaTime;
				if (_shiftStreakTimer <= 0) _shiftsInARow = 0;
			}
		}

		public void RegisterWeightShiftResult(bool success)
		{
			if (success)
			{
				_shiftsInARow++;
				_shiftStreakTimer = ShiftStreakTimeout;
				if (_shiftsInARow >= ShiftStreakTrigger)
				{
					// The message ID stays the same on every success, and the shift and dodge
					// messages last 7 seconds.
					AddEncouragementMessage(new EncouragementMessage(ShiftStreakID, GetKeyForID(ShiftStreakID).GetLocalizedText(), 3, TimeSpan.FromSeconds(7), null));
				}
			}
			else
			{
				_shiftsInARow = 0;
				_shiftStreakTimer = 0;
				RemoveEncouragementMessage(ShiftStreakID);
			}
		}

		public void RegisterSquatResult(bool success)
		{
			if (success)
			{
				_squatsInARow++;
				_squatStreakTimer = SquatStreakTimeout;
				if (_squatsInARow >= SquatStreakTrigger)
				{
                    // The localized squat text is formatted with the current count, for example 3
                    // on the third squat in a row.
                    AddEncouragementMessage(new EncouragementMessage(SquatStreakID, string.Format(GetKeyForID(SquatStreakID).GetLocalizedText(), _squatsInARow), 5, TimeSpan.FromSeconds(10), null));
				}
			}
			else
			{
				_squatsInARow = 0;
				_squatStreakTimer = 0;
				RemoveEncouragementMessage(SquatStreakID);
			}
		}

		public void RegisterDodgeResult(bool success)
		{
			if (success)
			{
				_dodgesInARow++;
				_dodgeStreakTimer = DodgeStreakTimeout;
				if (_dodgesInARow >= DodgeStreakTrigger)
				{
					AddEncouragementMessage(new EncouragementMessage(DodgeStreakID, GetKeyForID(DodgeStreakID).GetLocalizedText(), 3, TimeSpan.FromSeconds(7), null));
				}
			}
			else
			{
				// A failed dodge clears the streak and its message at once, without waiting for
				// the timeout.
				_dodgesInARow = 0;
				_dodgeStreakTimer = 0;
				RemoveEncouragementMessage(DodgeStreakID);
			}
		}

		#endregion
	}
}
