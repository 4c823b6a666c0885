/*
 * When this cyclist is knocked off, spawns a reward collectable above it and parents it to the
 * player's visual. The reward hops forward and is handed to the player's CollectableCollector when
 * the jump ends. After _destroyTime seconds, this cyclist is reattached and this GameObject is
 * destroyed.
 */
using Activity.General;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
	public class KnockedOffReward : ValvotixMonoBehaviour
	{
		[SerializeField]
		private Collectable _rewardPrefab = null;

		[SerializeField]
		private float _destroyTime = 8f;
		
		[GetComponent]
		private CyclistController _cyclist = null;
		
		[FindInScene]
		private PlayerCycleInputController _playerInput = null;

		protected override void Start()
		{
			base.Start();

			_cyclist.KnockedOffEvent += PlayerKnockedOff;
		}

		private void PlayerKnockedOff(CyclistController thisCyclist)
		{
			CyclistController player = _playerInput.GetCyclist();
			
			Collectable reward = CreateReward();
			reward.transform.position = thisCyclist.GetVisualPosition() + Vector3.up * 1f;
			// SetParent keeps the world position, so the jump starts at the knocked cyclist and
			// lands one unit up and one forward in the player's visual space.
			reward.transform.SetParent(player.GetVisualTransform());
			
			reward.transform.DOLocalJump(Vector3.up + Vector3.forward, 2f, 1, 0.5f)
				.OnComplete(() =>
				{
					player.GetComponent<CollectableCollector>().Collect(reward);
				});
			
			Invoke(nameof(DestroyAfterTime), _destroyTime);
		}

		private void DestroyAfterTime()
		{
			_cyclist.ReAttachCyclist();

			Destroy(gameObject);
		}

		private Collectable CreateReward()
		{
			return Instantiate(_rewardPrefab);
		}
	}
}
