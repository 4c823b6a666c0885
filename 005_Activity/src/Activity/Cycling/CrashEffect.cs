/*
 * Plays the crash smoke and sparks particles together when Activate is called, and plays the crash
 * sound only when one is assigned.
 */
using Activity.General;
using General;
using UnityEngine;

namespace Activity.Cycling
{
	public class CrashEffect : ValvotixMonoBehaviour
	{
		[SerializeField]
		private SoundEffectController _effectSound = null;
		
		[SerializeField]
		private ParticleSystem _crashSmokeParticles = null;
		
		[SerializeField]
		private ParticleSystem _crashSparksParticles = null;

		public void Activate()
		{
			_crashSmokeParticles.Play();
			_crashSparksParticles.Play();

			if (_effectSound != null)
				_effectSound.Play();
		}
	}
}
