/*
 * Plays player hit and footstep one-shots on a single AudioSource. Each sound is panned by the
 * caller's ratio and uses a random clip from the matching array, and footsteps pick the sand or
 * stone set by raycasting below the player's position.
 */
using System;
using General;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.Temple
{
	public class PlayerSoundManager : ValvotixMonoBehaviour
	{
		public enum SurfaceType
		{
			Sand = 1,
			Stone = 2
		}

		[SerializeField]
		private AudioSource _source;

		[SerializeField]
		private AudioClip[] _hitSounds;

		[SerializeField]
		private AudioClip[] _sandFootstepSounds;

		[SerializeField]
		private AudioClip[] _stoneFootstepSounds;


		public void PlayHitSound(float playerXRatio)
		{
			_source.panStereo = playerXRatio;
			_source.volume = 1.0f;
			// Random.Range with int bounds excludes the upper bound, so every index can come out,
			// but an empty clip array has no valid index.
			_source.PlayOneShot(_hitSounds[UnityEngine.Random.Range(0, _hitSounds.Length)]);
		}
		
		public void PlayFootstep(float playerXRatio, Vector3 playerPos)
		{
			_source.panStereo = playerXRatio;
			_source.volume = 0.75f;
			if (GetSurfaceType(playerPos) == SurfaceType.Sand)
			{
				_source.PlayOneShot(_sandFootstepSounds[UnityEngine.Random.Range(0, _sandFootstepSounds.Length)]);
			}
			else
			{
				_source.PlayOneShot(_stoneFootstepSounds[UnityEngine.Random.Range(0, _stoneFootstepSounds.Length)]);
			}
		}

		private SurfaceType GetSurfaceType(Vector3 playerPosition)
		{
			// The ray starts one unit above the position and reaches five units down, so a miss or
			// a hit with any other tag yields Stone.
			if (Physics.Raycast(playerPosition + Vector3.up, Vector3.down, out RaycastHit hit, 5) && hit.transform.CompareTag("TerrainType1"))
			{
				return SurfaceType.Sand;
			}

			return SurfaceType.Stone;
		}
	}
}
