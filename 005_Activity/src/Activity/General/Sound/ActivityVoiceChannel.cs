/*
 * Busy means the owned source is playing or any registered check returns true. TryPlay starts a
 * clip at once only when nothing is busy. Enqueue stores keys, which Tick plays one at a time, so
 * Tick must be called regularly to drain them. Both look clips up by key through the narrator
 * audio and skip keys that have none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Activity.General.Sound
{
    /// <summary>
    /// Serializes voice playback for one activity: localized narrator clips and in-game
    /// speech. Register other voice sources via
    /// <see cref="RegisterExternalVoice"/> so gameplay guidance waits for them.
    /// </summary>
    public class ActivityVoiceChannel
    {
        private readonly AudioSource _source;
        private readonly List<Func<bool>> _externalBusyChecks = new List<Func<bool>>();
        private readonly Queue<string> _queue = new Queue<string>();

        public ActivityVoiceChannel(AudioSource source)
        {
            _source = source;
        }

        public bool IsBusy
        {
            get
            {
                if (_source != null && _source.isPlaying)
                {
                    return true;
                }

                for (int i = 0; i < _externalBusyChecks.Count; i++)
                {
                    if (_externalBusyChecks[i] != null && _externalBusyChecks[i]())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void RegisterExternalVoice(Func<bool> isPlaying)
        {
            // A delegate that is already in the list, by delegate equality, is not added twice.
            if (isPlaying != null && !_externalBusyChecks.Contains(isPlaying))
            {
                _externalBusyChecks.Add(isPlaying);
            }
        }

        /// <summary>
        /// Plays the localized narrator clip if no voice is busy.
        /// </summary>
        public bool TryPlay(string narratorKey)
        {
            if (_source == null || string.IsNullOrEmpty(narratorKey))
            {
                return false;
            }

            // Nothing is queued on refusal, so the caller gets false and must retry or use
            // Enqueue.
            if (IsBusy)
            {
                return false;
            }

            AudioClip clip = AIAgent.NarratorAudio.GetClip(narratorKey);
            if (clip == null)
            {
                return false;
            }

            _source.clip = clip;
            _source.Play();
            return true;
        }

        public void Enqueue(string narratorKey)
        {
            if (string.IsNullOrEmpty(narratorKey))
            {
                return;
            }

            _queue.Enqueue(narratorKey);
        }

        public void Tick()
        {
            // Without a source, queued keys remain queued.
            if (_source == null || _queue.Count == 0 || IsBusy)
            {
                return;
            }

            // Keys with no clip are dropped and the loop moves on, so one Tick starts at most one
            // clip. For example, with the queue [a, b] where a has no clip, b plays and the queue
            // ends empty.
            while (_queue.Count > 0)
            {
                string key = _queue.Dequeue();
                AudioClip clip = AIAgent.NarratorAudio.GetClip(key);
                if (clip == null)
                {
                    continue;
                }

                _source.clip = clip;
                _source.Play();
                break;
            }
        }
    }
}
