/*
 * Plays clips loaded from Resources one after another through a queue, with timed waits between
 * them, and can play a single clip immediately over the queue. Update takes the next entry only
 * when the AudioSource is idle and no delay or immediate clip is running. Entries whose name holds
 * DELAY_ become a wait instead of a clip. The AudioSource is added in Awake and fetched with
 * GetComponent on each use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using General.Globals;
using General.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace General
{
    public class SoundPlayer : Singleton<SoundPlayer>
    {
        private readonly Queue<SoundInfo> _soundQueue = new();
        private SoundInfo _currentSoundInfo;
        private float _delayTimeRemaining;

        private Coroutine _playImmediateCoroutine;
        private bool _playingImmediate;

        public bool IsPlaying
        {
            get
            {
                return _soundQueue.Count > 0 ||
                       GetComponent<AudioSource>().isPlaying ||
                       _delayTimeRemaining > 0;
            }
        }

        [System.Obsolete]
        public bool PreventQueuingUntilComplete { get; set; }

        [UsedImplicitly]
        protected override void Awake()
        {
            base.Awake();
            gameObject.AddComponent<AudioSource>();
        }

        private void Update()
        {
            // While an immediate clip plays, the queue and any delay countdown are frozen until
            // its length has elapsed.
            if (_playingImmediate)
            {
                return;
            }

            if (_delayTimeRemaining > 0)
            {
                // Delays count down in scaled time, so they stop while the game is paused.
                _delayTimeRemaining -= Time.deltaTime;
                return;
            }

            if (PreventQueuingUntilComplete && (GetComponent<AudioSource>().isPlaying == false) && (_soundQueue.Count <= 0))
            {
                PreventQueuingUntilComplete = false;
            }

            if (GetComponent<AudioSource>().isPlaying || (_soundQueue.Count <= 0))
            {
                return;
            }

            _currentSoundInfo = _soundQueue.Dequeue();

            var filepath = _currentSoundInfo.Name;
            // Any name containing DELAY_ is treated as a wait. Example: AddDelay(1.5f) queues
            // DELAY_1.5, which parses back to 1.5 seconds; an unparsable number gives 0, so the
            // next entry plays on the following frame.
            if (filepath.Contains("DELAY_"))
            {
                _delayTimeRemaining = ConvertNoThrow.ToSingle(filepath.Replace("DELAY_", ""), 0f);
                return;
            }

            GetComponent<AudioSource>().clip = (AudioClip)Resources.Load(filepath);
            // A missing clip is logged, but Play is still called with a null clip.
            if (GetComponent<AudioSource>().clip == null)
            {
                Debug.LogError("SoundPlayer::Update - audio clip not found: " + filepath);
            }

            GetComponent<AudioSource>().Play();
        }

        private bool IsValidFilepath(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                Debug.LogError("Empty sound file path!");
                return false;
            }

            return true;
        }

        public void AddDelay(float timeInSeconds)
        {
            var delaySound = new SoundInfo
            {
                Name = "DELAY_" + timeInSeconds.ToString(CultureInfo.InvariantCulture)
            };

            _soundQueue.Enqueue(delaySound);
        }

        public void StopPlayingAndClearQueue()
        {
            if (GetComponent<AudioSource>() != null)
            {
                GetComponent<AudioSource>()
                    .Stop();
                GetComponent<AudioSource>().clip = null;
            }

            // A delay already counting down keeps running after this.
            _soundQueue.Clear();
        }

        public void PlayImmediate(AudioClip clip, bool isMutableVoiceSound = false)
        {
            // Stopping the earlier coroutine keeps its end-of-clip reset from releasing the queue
            // early while the new clip plays.
            if (_playImmediateCoroutine != null)
            {
                StopCoroutine(_playImmediateCoroutine);
                _playImmediateCoroutine = null;
            }

            _playingImmediate = false;

            _playImmediateCoroutine = StartCoroutine(PlayImmediateCoroutine(clip));

            _currentSoundInfo = new SoundInfo
            {
                Name = clip.ToString()
            };
        }

        private IEnumerator PlayImmediateCoroutine(AudioClip clip)
        {
            _playingImmediate = true;
            GetComponent<AudioSource>().PlayOneShot(clip);
            // Waits the clip's length in scaled time before letting the queue resume.
            yield return new WaitForSeconds(clip.length);
            _playingImmediate = false;
            _playImmediateCoroutine = null;
        }

        public static void StopAllSounds(bool exceptMusic = false)
        {
            foreach (var c in FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            {
                // With exceptMusic, sources on an object that also has a MusicPlayer are skipped;
                // every other active AudioSource found is stopped.
                if (exceptMusic && c.GetComponent<global::Activity.General.MusicPlayer>())
                {
                    continue;
                }

                c.Stop();
            }
        }

        private class SoundInfo
        {
            public string Name;
        }
    }
}
