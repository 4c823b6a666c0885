/*
 * Plays the assigned clip or a random one from a list, and does nothing once the activity
 * controller reports it is finished.
 */
using UnityEngine;
using Activity;

[RequireComponent(typeof(AudioSource))]
public class PlaySfx : MonoBehaviour
{
	AudioSource _audioSource;
	BaseActivityController _activityController;
    [SerializeField] AudioClip[] _randomSounds;
	void Awake()
	{
		_audioSource = this.GetComponent<AudioSource>();
	}

	void Start()
	{
		_activityController = FindAnyObjectByType<BaseActivityController>();
	}

	/// <summary>
	/// If no controller is found at Start, the activity never counts as finished.
	/// </summary>
	bool IsActivityFinished => _activityController != null && _activityController.Finished;

	public void PlaySound()
	{
		if (IsActivityFinished)
		{
			return;
		}

		if (_audioSource.clip != null)
		{
			_audioSource.Play();
		}
		else
		{
			Debug.LogWarning("No audio clip assigned to play.");
		}
	}

	public void PlayRandomSound()
	{
		if(IsActivityFinished)
		{
			return;
		}

		// Needs at least one clip; PlayOneShot layers over any playing sound and leaves the
		// source's clip unchanged.
		_audioSource.PlayOneShot(_randomSounds[Random.Range(0, _randomSounds.Length)]);
	}
}
