/*
 * Starts the speed particles one second after Start, using a coroutine that waits and then runs
 * the given action.
 */
using System;
using System.Collections;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
	public class PlayerFXController : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem _speedParticles = null;
		
		private void Start()
		{
			StartCoroutine(ActivateAfterDelay(1f, () =>
			{
				_speedParticles.Play();
			}));
		}

		IEnumerator ActivateAfterDelay(float delay, System.Action action)
		{
			yield return new WaitForSeconds(delay);
			action();
		}
	}
}
