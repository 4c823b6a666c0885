/*
 * Chooses the rafting setting: river or mountains.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Activity.Rafting
{
	public enum RaftingEnvironment
	{
		River,

		Mountains
	}
}
