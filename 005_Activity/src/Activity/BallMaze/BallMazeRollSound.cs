/*
 * Drives a looping rolling sound whose volume follows the ball's speed while it is on the ground.
 * The clip starts silent in Awake and plays whenever the component is enabled, and each frame
 * eases the volume toward a speed-based target. Once the activity controller found in Start
 * reports Finished, the sound stops and Update returns early from then on.
 */
using System;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    [RequireComponent(typeof(AudioSource))]
    public class BallMazeRollSound : MonoBehaviour
    {
        private BaseActivityController _activityController;
        
        [SerializeField] 
        private AudioClip _rollingSound;
        
        [SerializeField] 
        [Tooltip("Higher values = louder sound at lower speeds")]
        private float _speedToVolumeFactor = 0.15f;
        
        [SerializeField, Range(0.1f, 1f)] 
        [Tooltip("Minimum speed required to begin playing sound")]
        private float _minVelocityToPlaySound = 0.1f;
        
        [SerializeField, Range(1f, 20f)] 
        [Tooltip("How quickly sound volume transitions")]
        private float _lerpSpeed = 12f;
        
        [SerializeField] 
        private BallMazeSphere _ballMazeSphere;
        
        private AudioSource _audioSource;
        private float _targetVolume;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _audioSource.clip = _rollingSound;
            _audioSource.loop = true;
            _audioSource.volume = 0f;
        }

        private void Start()
        {
            _activityController = FindAnyObjectByType<BaseActivityController>();
        }

        private void OnEnable()
        {
            _audioSource.Play();
        }

        private void OnDisable()
        {
            _audioSource.Stop();
        }

        private void Update()
        {
            if (_activityController != null && _activityController.Finished)
            {
                if (_audioSource.isPlaying)
                {
                    _audioSource.Stop();
                }
                return;
            }

            
            _targetVolume = 0f;

            if (_ballMazeSphere != null && _ballMazeSphere.IsOnGround)
            {
                var speed = _ballMazeSphere.Rigidbody.linearVelocity.magnitude;
                if (speed > _minVelocityToPlaySound)
                {
                    // Only speed above the threshold counts: speed 2.1, threshold 0.1 and factor
                    // 0.15 give 0.3; in the air or below the threshold the target stays 0.
                    var scaledSpeed = speed - _minVelocityToPlaySound;
                    _targetVolume = Mathf.Clamp01(scaledSpeed * _speedToVolumeFactor);
                }
            }

            // Closes a fraction deltaTime × lerpSpeed of the gap each frame, e.g. 0.2 at 60 frames
            // per second with speed 12, so volume changes fade rather than jump.
            _audioSource.volume = Mathf.Lerp(_audioSource.volume, _targetVolume, Time.deltaTime * _lerpSpeed);
        }
    }
}
