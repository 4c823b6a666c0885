/*
 * A two-hand hanging item with range 1.65 that marks itself an arm raise on Start.
 */
using General.Globals;
using UnityEngine;

namespace Activity.Rafting.Interactable
{
	public class Hanging2HandItem : DoubleCollectible
	{
		public override float InRangeDistance => 1.65f;

		protected override void Start()
		{
			base.Start();
			IsArmRaise = true;
		}
	}
}
