/*
 * Tracks whether a reward has been collected or already reported missed; a miss reports one failed
 * weight shift to the scene's RoundController, then marks the reward collected.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
	public class Reward : MonoBehaviour
	{
		public bool HasBeenCollected { get; private set; }

		public virtual void ReportRewardCollected()
		{
			HasBeenCollected = true;
		}

		public virtual void Reset()
		{
			HasBeenCollected = false;
		}

		public void ReportMissOrFailure()
		{
			if(HasBeenCollected) return;

			OnMissOrFailure();
		}

		protected virtual void OnMissOrFailure()
		{
			FindAnyObjectByType<RoundController>().ReportWeightShiftResult(success: false);
			HasBeenCollected = true;
		}
	}
}
