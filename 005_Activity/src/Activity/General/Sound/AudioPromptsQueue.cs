/*
 * Plays queued localization keys one at a time on its own AudioSource. It waits while that source
 * plays or while the activity's voice channel is busy. It searches each frame until it finds an
 * activity with a voice channel, then registers its source there as an external voice, so the
 * channel's own clips wait for these prompts too.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace Activity.General.Sound
{
    public class AudioPromptsQueue : MonoBehaviour
    {
        [SerializeField] private AudioSource _source;
        [SerializeField] private Localize _localize;

        private readonly Queue<string> _queue = new Queue<string>();

        private ActivityVoiceChannel _voiceChannel;
        private bool _voiceRegistered;

        private void Update()
        {
            if (!_voiceRegistered)
            {
                BaseActivityController activity = FindFirstObjectByType<BaseActivityController>();
                if (activity != null && activity.VoiceChannel != null)
                {
                    _voiceChannel = activity.VoiceChannel;
                    _voiceChannel.RegisterExternalVoice(() =>
                        _source != null && _source.isPlaying);
                    _voiceRegistered = true;
                }
            }

            if (!_queue.Any() || _source.isPlaying)
            {
                return;
            }

            if (_voiceChannel != null && _voiceChannel.IsBusy)
            {
                return;
            }

            string localizeKey = _queue.Dequeue();
            AudioClip clip = AIAgent.NarratorAudio.GetClip(localizeKey);

            // With no narrator clip, the key is handed to the Localize component and the source
            // plays whatever clip it then holds.
            if (clip != null)
            {
                _source.clip = clip;
            }
            else
            {
                _localize.Term = localizeKey;
            }

            _source.Play();
        }

        public void EnqueueAudio(string localizeKey)
        {
            _queue.Enqueue(localizeKey);
        }
    }
}
