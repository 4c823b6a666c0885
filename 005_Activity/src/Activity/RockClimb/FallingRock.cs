/*
 * Moves a rock straight down at a fixed speed and has a separate trail particle system follow it.
 * DestroyObstacle removes the rock either with a burst effect and a fading trail, or at once.
 */
using UnityEngine;

namespace Activity.RockClimb
{
    [RequireComponent(typeof(Rigidbody))]
    public class FallingRock : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _trailParticlesPrefab;
        [SerializeField] private ParticleSystem _destructionParticles;
        private Rigidbody _myRigidbody;
        /// <summary>
        /// Looks up the Rigidbody on first access and caches it.
        /// </summary>
        public Rigidbody Rigidbody => _myRigidbody != null ? _myRigidbody : _myRigidbody = GetComponent<Rigidbody>();

        private ParticleSystem _trailParticles;


        private const float Speed = 3f;


        private void Start()
        {
            // The trail is created with no parent. It is moved by hand each step and can outlive
            // the rock.
            _trailParticles = Instantiate(_trailParticlesPrefab);
        }

        private void FixedUpdate()
        {
            // Velocity is reset every physics step, so gravity and collisions never change the
            // fall speed of 3 units per second.
            Rigidbody.linearVelocity = Vector3.down * Speed;
            _trailParticles.transform.position = transform.position;
        }

        public void DestroyObstacle(bool withEffect = true)
        {
            if (withEffect)
            {
                // The trail is stopped and destroyed after its duration, so particles already
                // emitted can fade out. Without the effect the trail object is destroyed at once.
                Instantiate(_destructionParticles).transform.position = transform.position;
                _trailParticles.Stop();
                Destroy(_trailParticles.gameObject, _trailParticles.main.duration);
            }
            else
            {
                Destroy(_trailParticles.gameObject);
            }

            Destroy(gameObject);
        }
    }
}
