/*
 * Counts three kinds of progress events and queues a localized encouragement message once a
 * counter reaches its threshold. Only the perfect-challenge streak is ever reset, by a respawn.
 */
using System;
using Activity.General;
using General.Attributes;
using General.Extensions;
using UI.InGameUI;

namespace Activity.BallMaze
{
	public class BallMazeMessageManager : TimerMessageManager
	{
		private int _numFlexions;
		private const string KeepFlexingID = "KeepFlexing";
		private const int FlexTrigger = 100;

		private int _numChallenges;
		private const string NumChallengesID = "NumChallenges";
		private const int NumChallengesTrigger = 5;

		private int _perfectChallengeStreak;
		private const string PerfectChallengeID = "OnTrack";
		private const int PerfectChallengeTrigger = 3;

		
		public BallMazeMessageManager(BaseActivityController context, ActivityTimer activityTimer) : base(context, activityTimer)
		{
		}

		/// <summary>
		/// The threshold is checked after adding, so every call at or past 5 queues a message; e.g.
		/// calls with 2, 2, 2 trigger on the third, with 6 formatted into the text.
		/// </summary>
		public void RegisterChallengesCompleted(int numCompleted)
		{
			_numChallenges += numCompleted;

			if (_numChallenges >= NumChallengesTrigger)
			{
				AddEncouragementMessage(new EncouragementMessage(NumChallengesID, string.Format(GetKeyForID(NumChallengesID).GetLocalizedText(), _numChallenges), 
																 3, new TimeSpan(0, 0, 5)));
			}
		}

		public void RegisterPerfectChallenges(int numPerfect)
		{
			_perfectChallengeStreak += numPerfect;

			if (_perfectChallengeStreak >= PerfectChallengeTrigger)
			{
				AddEncouragementMessage(new EncouragementMessage(PerfectChallengeID, GetKeyForID(PerfectChallengeID).GetLocalizedText(), 
																 3, new TimeSpan(0, 0, 5)));
			}
		}

		/// <summary>
		/// Withdraws any queued OnTrack message, so three more perfect challenges are needed to
		/// earn it again.
		/// </summary>
		public void ReportRespawn()
		{
			_perfectChallengeStreak = 0;
			RemoveEncouragementMessage(PerfectChallengeID);
		}
		
		/// <summary>
		/// The 100th call and each later one queue a message.
		/// </summary>
		public void RecordTrunkFlexion()
		{
			_numFlexions++;
			
			if (_numFlexions >= FlexTrigger)
			{
				AddEncouragementMessage(new EncouragementMessage(KeepFlexingID, GetKeyForID(KeepFlexingID).GetLocalizedText(), 
																 3, new TimeSpan(0, 0, 5)));
			}
		}
	}
}
