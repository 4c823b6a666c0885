/*
 * Holds a bike's physics, wheel spin, sounds, animator and pose. Awake stores the bike's parent
 * and local pose so ResetTransform can put it back after DetachFromCyclist unparents it.
 * SetPhysicsState switches between a kinematic bike and a simulated one with an active collider.
 * Wheel spin builds up through RotateWheels and is applied by UpdateVisuals, while
 * UpdateBikeSounds crossfades pedal and free-spin audio from the owning cyclist's speed.
 */
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace Activity.Cycling
{
    using ValvotixMonoBehaviour = global::General.ValvotixMonoBehaviour;

    public class CyclingBikeController : ValvotixMonoBehaviour
    {
        [GetComponent(Mode = GetComponentMode.IncludeParents)]
        private CyclistController _cyclistController;

        [SerializeField]
        private Collider _bikeCollider;

        [SerializeField]
        private Rigidbody _bikeRigid;

        [SerializeField]
        private float _revolutionPerVelocity = 1f;

        [SerializeField]
        private Transform _frontWheel;
        [SerializeField]
        private Transform _backWheel;

        [SerializeField]
        private ParticleSystem _groundedParticles;

        /// <summary>
        /// Running wheel angle in degrees, used as the Euler z rotation of both wheels.
        /// </summary>
        private float _totalRotations;
    
        private Transform originalParent;
        private Vector3 originalLocalPos;
        private Quaternion originalLocalRot;
        [GetComponent]
        private Animator _bikeAnimator;
        
        [SerializeField]
        private AudioSource BikePedalSound;
        [SerializeField] 
        private AudioSource BikeFreeSpinSound;

        protected override void Awake()
        {
            base.Awake();
            originalParent = transform.parent;
            originalLocalPos = transform.localPosition;
            originalLocalRot = transform.localRotation;
            _bikeAnimator = GetComponent<Animator>();
        }

        public void SetPhysicsState(bool enabled, bool resetTransform = true)
        {
            if (resetTransform)
            {
                // Reattaching first puts the bike back in its stored pose before physics is
                // switched.
                ResetTransform();
            }
            _bikeCollider.enabled = enabled;
            // Turning physics off makes the rigidbody kinematic, so it no longer reacts to forces.
            _bikeRigid.isKinematic = !enabled;
        }

        public void DetachFromCyclist()
        {
            transform.parent = null;
            _groundedParticles.Stop();
        }

        public void ResetTransform()
        {
            transform.parent = originalParent;
            transform.localPosition = originalLocalPos;
            transform.localRotation = originalLocalRot;
            _groundedParticles.Play();
        }

        public void RotateWheels(float velocity)
        {
            // Grows without bound as velocity is added each call; Euler angles wrap, so the
            // visible rotation repeats.
            _totalRotations += velocity * _revolutionPerVelocity;
        }
    
        public void AddForce(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Impulse)
        {
            _bikeRigid.AddForceAtPosition(force, position, mode);
        }

        public Vector3 GetFrontWheelPosition()
        {
            return _frontWheel.transform.position;
        }

        public Vector3 GetBackWheelPosition()
        {
            return _backWheel.transform.position;
        }

        public void UpdateVisuals()
        {
            _frontWheel.localRotation = Quaternion.Euler(0, 90, _totalRotations);
            _backWheel.localRotation = Quaternion.Euler(0, 90, _totalRotations);
        }

        public void UpdateBikeSounds()
        {
            if (_cyclistController == null)
                return;
            
            float normalizedVelocity = _cyclistController.GetNormalizedVelocity();
            // Any non-zero pedal speed counts as pedalling, including negative values.
            if (Mathf.Abs(_cyclistController.GetPedalSpeed()) > 0)
            {
                // Lerp toward 0 with deltaTime*10 fades the other sound out gradually; at 60 fps
                // about a sixth of the volume goes each frame.
                BikeFreeSpinSound.volume = Mathf.Lerp(BikeFreeSpinSound.volume, 0, Time.deltaTime*10);
                // Volume and pitch follow normalized velocity directly; Mathf.Lerp clamps it to 0
                // to 1, so velocity above normal stays at 1 and 1.2.
                BikePedalSound.volume = Mathf.Lerp(0.1f, 1f, normalizedVelocity);
                BikePedalSound.pitch = Mathf.Lerp(0.9f, 1.2f, normalizedVelocity);
            }
            else
            {
                BikePedalSound.volume = Mathf.Lerp(BikePedalSound.volume, 0, Time.deltaTime*10);
                BikeFreeSpinSound.volume = Mathf.Lerp(0, 1f, normalizedVelocity);
                BikeFreeSpinSound.pitch = Mathf.Lerp(0.9f,1.2f,normalizedVelocity);
            }
        }

        public void SetBikeSpeed(float speed, float multiplier)
        {
            _bikeAnimator.SetFloat("Speed",speed);
            _bikeAnimator.SetFloat("SpeedMultiplier",multiplier);
        }

        public void ResetAnimation()
        {
            _bikeAnimator.Rebind();
            // Rebind resets the animator, and Update(0) applies its default pose at once rather
            // than on the next frame.
            _bikeAnimator.Update(0f);
        }

        public Vector3 GetBikeCenter()
        {
            return _bikeCollider.bounds.center;
        }
    }
}
