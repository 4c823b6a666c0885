/*
 * Base input source for a cyclist; Velocity reads zero unless a subclass overrides it.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
	public class CycleInputController : global::General.ValvotixMonoBehaviour
	{
		[GetComponent] protected CyclistController _cyclist;
		public virtual float Velocity => 0.0f;

		public CyclistController GetCyclist() => _cyclist;
	}
}
