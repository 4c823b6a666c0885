/*
 * Base for obstacles that adjust themselves from a difficulty ratio.
 */
using General;
using UnityEngine;

namespace Activity.BallMaze
{
	public abstract class Obstacle : ValvotixMonoBehaviour
	{
		public abstract void SetDifficulty(float difficultyRatio);
	}
}
