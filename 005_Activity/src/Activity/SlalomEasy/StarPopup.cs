/*
 * Destroys its game object as soon as its particle system is not playing, including the first
 * frame if it never started.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class StarPopup : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _starParticles;
        
        private void Update()
        {
            if (!_starParticles.isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}
