/*
 * Watches the player's cyclist movement. When one step takes the player from behind this cyclist's
 * traveled distance to beyond it, it raises PlayerPassedEvent and notifies the player input
 * controller, which raises its own passed event.
 */
using System;
using General;
using General.Attributes;

namespace Activity.Cycling
{
	public class PlayerPassedListener : ValvotixMonoBehaviour
	{
		[FindInScene]
		private PlayerCycleInputController _playerInput = null;
		
		[GetComponent]
		private CyclistController _thisCyclist = null;

		public Action<CyclistController, CyclistController> PlayerPassedEvent = (x,y) => { };

		protected override void Start()
		{
			base.Start();

			_playerInput.GetCyclist().CyclistMovedEvent += PlayerMoved;
		}

		private void PlayerMoved(CyclistController player, float prevPos, float currentPos)
		{
			if (!gameObject.activeSelf || !enabled)
				return;
			
			float selfPassedDistance = _thisCyclist.TotalDistanceTraveled;

			// Both comparisons are strict, so a step that starts or ends exactly at this cyclist's
			// distance is not a pass.
			if (prevPos < selfPassedDistance && currentPos > selfPassedDistance)
			{
				PlayerPassedEvent.Invoke(player, _thisCyclist);
				_playerInput.PassedCyclist(_thisCyclist);
			}
		}

		private void OnDestroy()
		{
			_playerInput.GetCyclist().CyclistMovedEvent -= PlayerMoved;
		}
	}
}
