/*
 * Plays the AudioSource held in its GetComponent-tagged field when PlayRewardSound is called.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
	public class BallMazeRewardSound : ValvotixMonoBehaviour
	{
		[GetComponent]
		private AudioSource _rewardAudioSource;

		public void PlayRewardSound()
		{
			_rewardAudioSource.Play();
		}
	}
}
