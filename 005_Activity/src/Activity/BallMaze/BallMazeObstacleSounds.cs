/*
 * Plays collision sound effects for the ball maze through one AudioSource on the same GameObject.
 * Callers choose the category by calling the bounce, wall or environment method, and the
 * environment method picks water or terrain clips by its flag. Each clip's volume is its category
 * volume scaled by a shared master volume.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    /// <summary>
    /// Each method picks a random clip from its array, so an empty array throws on indexing.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class BallMazeObstacleSounds : ValvotixMonoBehaviour
    {
        [GetComponent]
        private AudioSource _source;

        [SerializeField] private float _bounceVolume = 1.0f;
        [SerializeField] private float _environmentCollisionVolume = 1.0f;
        [SerializeField] private float _wallVolume = 0.5f;
        /// <summary>
        /// Multiplies every category volume, so setting it to 0 silences all three methods.
        /// </summary>
        [SerializeField] private float _masterVolume = 1f;
        
        [SerializeField] private AudioClip[] _bounceSounds;
        [SerializeField] private AudioClip[] _terrainCollisionSounds;
        [SerializeField] private AudioClip[] _waterCollisionSounds;
        [SerializeField] private AudioClip[] _wallSounds;

        public void PlayBounceSound()
        {
            // Effective volume is the category volume times master, e.g. wall 0.5 × master 1 =
            // 0.5.
            var volume = _bounceVolume * _masterVolume;
            // Unity's integer Random.Range excludes its upper bound, so with three clips the index
            // is 0, 1 or 2. PlayOneShot lets rapid hits overlap rather than cutting off the clip
            // already playing.
            _source.PlayOneShot(_bounceSounds[Random.Range(0, _bounceSounds.Length)], volume);
        }

        public void PlayEnvironmentCollisionSfx(bool isWater)
        {
            var volume = _environmentCollisionVolume * _masterVolume;
            
            // Water and terrain share the environment volume; only the clip array differs.
            if (isWater) _source.PlayOneShot(_waterCollisionSounds[Random.Range(0, _waterCollisionSounds.Length)], volume);
            else _source.PlayOneShot(_terrainCollisionSounds[Random.Range(0, _terrainCollisionSounds.Length)], volume);
        }

        public void PlayWallSound()
        {
            var volume = _wallVolume * _masterVolume;
            _source.PlayOneShot(_wallSounds[Random.Range(0, _wallSounds.Length)], volume);
        }
    }
}
