/*
 * Holds the width and height of one door section for other code.
 */
using UnityEngine;

namespace Activity.BallMaze
{
	public class DoorSection : MonoBehaviour
	{
		public const float SectionWidth = 2.5f;
		public const float SectionHeight = 2.9f;
	}
}
