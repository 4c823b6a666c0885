/*
 * Gives the player a collectable for passing this cyclist, at most once per _rewardCoolDown
 * seconds and not while the cyclist is knocked off. The reward appears above this cyclist, hops
 * onto the player's visual and is collected when the jump finishes, then PlayerPassedUnityEvent
 * fires.
 */
using Activity.General;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace Activity.Cycling
{
	[RequireComponent(typeof(PlayerPassedListener))]
	public class PlayerPassedReward : ValvotixMonoBehaviour
	{
		[SerializeField]
		private Collectable _rewardPrefab = null;

		[SerializeField]
		private float _rewardCoolDown = 20f;

		[GetComponent]
		private PlayerPassedListener _passedListener = null;

		/// <summary>
		/// Starts far in the past so the first pass can reward at once; at time 0 with the default
		/// 20 s cooldown, 0 - (-1000) = 1000 &gt; 20.
		/// </summary>
		private float _lastReward = -1000f;

		public UnityEvent PlayerPassedUnityEvent = null;

		protected override void Start()
		{
			base.Start();
			
			_passedListener.PlayerPassedEvent += PlayerPassedUs;
		}
		
		private void PlayerPassedUs(CyclistController player, CyclistController thisCyclist)
		{
			if (!enabled)
				return;
			
			if (Time.time - _lastReward > _rewardCoolDown 
			    && !thisCyclist.IsKnockedOff)
			{
				Collectable reward = CreateReward();
				reward.transform.position = thisCyclist.GetVisualPosition() + Vector3.up * 1f;
				reward.transform.SetParent(player.GetVisualTransform());

				reward.transform.DOLocalJump(Vector3.up + Vector3.forward, 2f, 1, 0.5f)
					.OnComplete(() =>
					{
						player.GetComponent<CollectableCollector>().Collect(reward);
					});

				PlayerPassedUnityEvent.Invoke();
				
				_lastReward = Time.time;
			}
		}

		private Collectable CreateReward()
		{
			return Instantiate(_rewardPrefab);
		}
	}
}
