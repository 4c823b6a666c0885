/*
 * Plays a random clip from _hitSounds, panned by the player x ratio passed in; PlayOneShot lets
 * hits overlap.
 */
using General;
using UnityEngine;

namespace Activity.SlalomEasy.Sound
{
    public class PlayerSoundManager : ValvotixMonoBehaviour
    {
        [SerializeField] private AudioSource _source;

        [SerializeField] private AudioClip[] _hitSounds;

        public void PlayHitSound(float playerXRatio)
        {
            _source.panStereo = playerXRatio;
            // Integer Range excludes the max, so every index is valid; an empty array would throw.
            _source.PlayOneShot(_hitSounds[Random.Range(0, _hitSounds.Length)]);
        }
    }
}
