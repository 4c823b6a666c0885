/*
 * Hides an AI cyclist and detaches it from the ground when its course distance falls outside a
 * window around the player's and it is also far away in space; otherwise it shows the cyclist.
 */
using UnityEngine;
using General.Attributes;

namespace Activity.Cycling
{
	public class CyclistAICuller : global::General.ValvotixMonoBehaviour
	{
		[GetComponent] private CyclistController _cyclist;
		[SerializeField] float _cullRangeMax = 30f;
		[SerializeField] float _cullRangeMin;
		[FindInScene] PlayerCycleInputController _playerInput;
		CyclistController _playerCyclist;
		protected override void Start()
		{
			base.Start();
			_playerCyclist = _playerInput.GetComponent<CyclistController>();
		}

		private void LateUpdate()
		{
			var vecToPLayer = transform.position - _playerCyclist.transform.position;

			// Outside the window [player + min, player + max]: with max 30 and the player at 100,
			// an AI at 135 is culled only if it is also more than 30 units away in space.
			if (_cyclist.TotalDistanceTraveled > _playerCyclist.TotalDistanceTraveled + _cullRangeMax ||
				_cyclist.TotalDistanceTraveled < _playerCyclist.TotalDistanceTraveled + _cullRangeMin)
			{
				if (_cyclist.TotalDistanceTraveled > _playerCyclist.TotalDistanceTraveled + _cullRangeMax)
				{
					if (vecToPLayer.sqrMagnitude > _cullRangeMax * _cullRangeMax)
						Cull();
					else
						Show();
				}
				else
				{
					if (vecToPLayer.sqrMagnitude > _cullRangeMin * _cullRangeMin)
						Cull();
					else
						Show();
				}
			}
			else
			{
				Show();
			}
		}

		void Cull()
		{
			_cyclist.ShowCyclistVisuals(false);
			_cyclist.AttachToGround = false;
		}
		
		void Show()
		{
			_cyclist.ShowCyclistVisuals(true);
			_cyclist.AttachToGround = true;
		}
	}
}
