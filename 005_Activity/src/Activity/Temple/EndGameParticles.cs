/*
 * Starts or stops every particle system in its serialized list together; with an empty list the
 * call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Activity.Temple
{
    public class EndGameParticles : MonoBehaviour
    {
        [SerializeField]
        private List<ParticleSystem> _endOfGameParticles = new List<ParticleSystem>();

        public void SetEndOfGameParticlesActive(bool active)
        {
            foreach (var particle in _endOfGameParticles)
            {
                if (active)
                    particle.Play();
                else
                    particle.Stop();
            }
        }
    }
}
