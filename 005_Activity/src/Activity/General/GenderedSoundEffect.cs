/*
 * Plays a random clip from the male or female list at a random pitch between the min and max on
 * the AudioSource fetched at Start.
 */
using UnityEngine;

namespace Activity.General
{
  public class GenderedSoundEffect : MonoBehaviour
  {
    [SerializeField] private AudioClip[] _maleClips;
    [SerializeField] private AudioClip[] _femaleClips;

    [SerializeField] private float _minPitch = 1;
    [SerializeField] private float _maxPitch = 1;

    [SerializeField] private bool _playOnStart;

    private AudioSource _audio;
    public AudioSource Audio => _audio;

    private void Start()
    {
      _audio = GetComponent<AudioSource>();

      if (_playOnStart)
      {
        Play();
      }
    }

    public void Play(bool female = false)
    {
      var clips = _maleClips;
      if (female)
      {
        clips = _femaleClips;
      }

      // The int overload of Random.Range excludes its upper bound, so the index stays inside the
      // array; the float overload used for pitch includes both ends.
      _audio.clip = clips[Random.Range(0, clips.Length)];
      _audio.pitch = Random.Range(_minPitch, _maxPitch);
      _audio.Play();
    }

    public void Stop()
    {
      _audio.Stop();
    }
  }
}
