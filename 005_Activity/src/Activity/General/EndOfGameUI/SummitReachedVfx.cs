using AssetKits.ParticleImage;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    /// <summary>
    /// Effect shown when the player reaches the summit.
    /// Plays AssetKits.ParticleImage and an AudioSource; missing components are skipped.
    /// </summary>
    public class SummitReachedVfx : MonoBehaviour
    {
        [SerializeField] private ParticleImage _particle;
        [SerializeField] private AudioSource _audio;

        /// <summary>
        /// The effect moves to the given point before playing, so it can be reused at any position.
        /// </summary>
        public void Play(Vector3 worldPosition)
        {
            transform.position = worldPosition;
            if (_particle != null) _particle.Play();
            if (_audio != null) _audio.Play();
        }
    }
}
