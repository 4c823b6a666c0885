/*
 * Drives a physics see-saw whose tilt around its local z axis is held within ±85° and pushed back
 * toward level by torque, with a creak each time the tilt moves far enough. FixedUpdate does
 * nothing once the activity controller reports finished. Otherwise it clamps and corrects the
 * angle first and then checks for sound, so the sound check sees the clamped angle. SetSize and
 * GetDimensions serve editor layout, and SetDifficulty sets the return strength that ControlAngle
 * uses.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(AudioSource))]
    public class SeeSaw : Obstacle
    {
        [FindInScene]
        private BallMazeActivityController _activityController;
        
        [GetComponent]
        private Rigidbody _myRigidbody;
        
        [SerializeField]
        private Transform _platformBase;

        [SerializeField]
        private Transform _hingeBase;

        [SerializeField]
        private MeshRenderer[] _seeSawMeshes;

        [SerializeField] private Material _seeSawMat1;
        [SerializeField] private Material _seeSawMat2;

        private AudioSource _audioSource;
        [SerializeField] private AudioClip[] _seeSawSounds;
        [SerializeField] private float _seeSawSoundsVolume = 0.5f;

        [SerializeField]
        private float _angleChangeThreshold = 5f;
        private float _lastSoundTriggeredAngle = 0f;

        private const float MaxRot = 85f;
        
        private const float MinReturnForceFactor = 60f;
        private const float MaxReturnForceFactor = 90f;
        private float _returnForceFactor;

        private const float HingeLengthBuffer = 0.001f;

        public override void SetDifficulty(float difficultyRatio)
        {
            // Harder means a weaker pull back to level: ratio 0 gives 90 and ratio 1 gives 60.
            _returnForceFactor = Mathf.Lerp(MaxReturnForceFactor, MinReturnForceFactor, difficultyRatio);
        }

        public void SetSeeSawMat(bool alternateMat)
        {
            Material newMaterial = alternateMat ? _seeSawMat2 : _seeSawMat1;
            foreach (MeshRenderer mesh in _seeSawMeshes)
            {
                mesh.material = newMaterial;
            }
        }

        public void SetSize(float platformWidth, float PlatformLength)
        {
            //only apply these scale changes in the editor!
            if (Application.isPlaying) return;
            
            Vector3 scale = _platformBase.localScale;
            scale.x = platformWidth;
            scale.z = PlatformLength;
            _platformBase.localScale = scale;

            Vector3 scale2 = _hingeBase.localScale;
            scale2.z = PlatformLength + HingeLengthBuffer;
            _hingeBase.localScale = scale2;
        }

        public Vector3 GetDimensions => _platformBase.localScale;

        protected override void Awake()
        {
            base.Awake();
            _audioSource = GetComponent<AudioSource>();
        }
        
        private void FixedUpdate()
        {
            if (_activityController.Finished) return;
            ControlAngle();
            DetectTipping();
        }
        
        private void ControlAngle()
        {
            Vector3 eulerAngles = transform.localEulerAngles;
            // Euler angles come back in 0–360, so 350° becomes −10° here before clamping. This
            // lets the clamp and the torque sign treat left and right tilt the same way.
            while (eulerAngles.z > 180f)
            {
                eulerAngles.z -= 360;
            }
            eulerAngles.z = Mathf.Clamp(eulerAngles.z, -MaxRot, MaxRot);
            transform.localEulerAngles = eulerAngles;

            // Torque is proportional to the tilt and opposes it: at 42.5° with factor 90 the
            // torque is −42.5 / 85 × 90 = −45.
            _myRigidbody.AddRelativeTorque(new Vector3(0, 0, -eulerAngles.z / MaxRot * _returnForceFactor));
        }

        private void DetectTipping()
        {
            Vector3 eulerAngles = transform.localEulerAngles;
            while (eulerAngles.z > 180f)
            {
                eulerAngles.z -= 360;
            }
            float currentAngle = Mathf.Abs(eulerAngles.z);
            // Uses the absolute tilt, so a swing from +3° to −3° counts as no change. With
            // threshold 5, moving from 0° to 6° plays a sound and makes 6° the new reference.
            if (Mathf.Abs(currentAngle - _lastSoundTriggeredAngle) > _angleChangeThreshold)
            {
                PlaySeeSawSound();
                _lastSoundTriggeredAngle = currentAngle;
            }
        }

        private void PlaySeeSawSound()
        {
            // Stopping first cuts off any sound still playing on this source before the new,
            // randomly chosen clip starts.
            _audioSource.Stop();
            _audioSource.PlayOneShot(_seeSawSounds[Random.Range(0, _seeSawSounds.Length)], _seeSawSoundsVolume);
        }
    }
}
