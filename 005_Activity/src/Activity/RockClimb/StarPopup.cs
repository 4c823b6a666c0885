/*
 * Raises itself 1.25 units on start, plays its star particles, and destroys its own GameObject on
 * the first frame the particle system is no longer playing.
 */
using UnityEngine;

namespace Activity.RockClimb
{
    public class StarPopup : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _starParticles;

        private const float SpawnHeight = 1.25f;

        private void Start()
        {
            transform.position += Vector3.up * SpawnHeight;
            _starParticles.Play();
        }

        private void Update()
        {
            if (!_starParticles.isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}
