/*
 * Sets an audio source's volume from how fast an elevator platform moves, and stops the sound once
 * the activity controller reports finished. Each frame compares the platform's position with the
 * one stored on the previous frame, so Start must store the first position before any Update runs.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb
{
    public class ElevatorSoundController : global::General.ValvotixMonoBehaviour
    {
        [FindInScene]
        private BaseActivityController _activityController;

        [SerializeField]
        private MovingPlatform _elevatorPlatform;

        [SerializeField]
        private float _minVolume;
        [SerializeField]
        private float _maxVolume;
        
        [GetComponent]
        private AudioSource _audio;

        private Vector3 _lastPos;

        protected override void Start()
        {
            base.Start();
            _lastPos = _elevatorPlatform.transform.position;
        }

        private void Update()
        {
            // With no activity controller found, this check is skipped and the sound keeps
            // tracking the platform.
            if (_activityController != null && _activityController.Finished)
            {
                if (_audio.isPlaying)
                {
                    _audio.Stop();
                }
                return;
            }
            // Displacement per second, divided by MoveRate and clamped to 0..1. For
            // example, 0.02 in 0.02 s with MoveRate 2 gives 0.5.
            var magnitude = (_elevatorPlatform.transform.position - _lastPos).magnitude / Time.deltaTime / _elevatorPlatform.MoveRate;
            var newVolume = Mathf.Lerp(_minVolume, _maxVolume, Mathf.Clamp(magnitude, 0f, 1f));
            
            _audio.volume = newVolume;
            // Stored after use so the next frame measures only its own movement.
            _lastPos = _elevatorPlatform.transform.position;
        }
    }
}
