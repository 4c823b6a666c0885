/*
 * Plays a random clip from its list at a random pitch on the sibling AudioSource, and stays silent
 * once the activity controller found at Start reports that it has finished.
 */
using UnityEngine;

namespace Activity.General
{
  [RequireComponent(typeof(AudioSource))]
  public class SoundEffectController : MonoBehaviour
  {
    [SerializeField] private AudioClip[] _clips;

    [SerializeField] private float _minPitch = 1;
    [SerializeField] private float _maxPitch = 1;

    [SerializeField] private bool _playOnStart;

    private AudioSource _audio;
    public AudioSource Audio => _audio;
    
    private BaseActivityController _activityController;
    /// <summary>
    /// With no activity controller in the scene this is false, so playback is never blocked.
    /// </summary>
    private bool IsActivityFinished => (_activityController != null && _activityController.Finished);

    private void Start()
    {
      _audio = GetComponent<AudioSource>();
      _activityController = FindAnyObjectByType<BaseActivityController>();

      if (_playOnStart)
      {
        Play();
      }
    }

    public void Play()
    {
      if (IsActivityFinished)
      {
        return;
      }
      _audio.clip = _clips[Random.Range(0, _clips.Length)];
      _audio.pitch = Random.Range(_minPitch, _maxPitch);
      _audio.Play();
    }

    public void PlayDelayed(float delay)
    {
      if (IsActivityFinished)
      {
        return;
      }
      // Play checks the finished flag again when the delay ends, so a sound scheduled before the
      // activity finishes is still suppressed.
      Invoke(nameof(Play), delay);
    }

    public void Stop()
    {
      _audio.Stop();
    }
  }
}
