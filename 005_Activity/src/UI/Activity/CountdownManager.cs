/*
 * Runs a two-step Ready then Go countdown. Each step spawns a CountdownItemController from a
 * prefab, and the narrator clip plays when Ready appears. BeginCountdown fills the queue. Update
 * dequeues one step every TimeForEachItem seconds of scaled time, and sets Finished once the queue
 * is empty and the last item reports IsFinished. Paused freezes the timer, Skip forces Finished,
 * and Reset clears everything back to the finished state.
 */
using System;
using System.Collections.Generic;
using AIAgent;
using General;
using General.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Activity
{
    public class CountdownManager : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Seconds between steps, also passed to each item as its full animation length. With two
        /// steps, the countdown lasts about 1.8 s.
        /// </summary>
        private const float TimeForEachItem = 0.9f;
        
        [UsedImplicitly]
        public GameObject CountdownItemPrefab;

        [SerializeField]
        private AudioClip _countdownGoSound;

        [SerializeField]
        private AudioClip _countdownReadySound;

        [SerializeField] 
        private Color _readyColor = Color.yellow;
        
        [SerializeField]
        private Color _goColor = Color.green;

        private const string ReadyKey = "GameGeneral/Ready";
        private const string GoKey = "GameGeneral/Go";

        private const string ReadyGoNarratorKey = "Audio/General/ReadyGoAudio";

        /// <summary>
        /// Steps still to be shown; an empty queue together with a finished last item ends the
        /// countdown.
        /// </summary>
        private readonly Queue<CountdownStep> _messageQueue = new Queue<CountdownStep>();
        
        private CountdownItemController _lastItemController;
        private AudioSource _narratorSource;
        /// <summary>
        /// Starts at 0, so the first step appears on the first unpaused Update after
        /// BeginCountdown.
        /// </summary>
        private float _timeUntilNextItem;
        
        public bool Finished { get; private set; }
        /// <summary>
        /// While true, Update returns before doing anything, so the timer and the spawned items'
        /// progress checks are frozen.
        /// </summary>
        public bool Paused { get; set; }
        /// <summary>
        /// Skip is never cleared here. While it stays true, Finished is forced back to true every
        /// frame, even after BeginCountdown. The current item is left in place rather than
        /// destroyed.
        /// </summary>
        public bool Skip { get; set; }

        [UsedImplicitly]
        protected override void Awake()
        {
            base.Awake();
            Reset();
        }

        [UsedImplicitly] 
        private void Update()
        {
            if (Paused)
            {
                return;
            }

            if (Skip)
            {
                Finished = true;
            }

            if (Finished)
            {
                return;
            }

            // Uses scaled time, so a timeScale of 0 also stalls the countdown, even when Paused is
            // false.
            _timeUntilNextItem -= Time.deltaTime;

            var canInstantiateNextItem = _timeUntilNextItem <= 0;
            var shouldShowNextItem     = _messageQueue.Count > 0;
            if (canInstantiateNextItem && shouldShowNextItem)
            {
                InstantiateCountdownItem(TimeForEachItem);
                _timeUntilNextItem = TimeForEachItem;
            }

            // With the timings above, Ready spawns at 0 s and Go at 0.9 s, replacing Ready. Go
            // finishes at about 1.8 s, when it is destroyed and Finished is set.
            if (_messageQueue.Count == 0
                && _lastItemController != null
                && _lastItemController.IsFinished)
            {
                DestroyCurrentCountdownItem();
                Finished = true;
            }
        }
        
        public void BeginCountdown()
        {
            // Reset leaves Finished as true, so it must be set to false after filling the queue,
            // or Update would ignore the new steps.
            Reset();
            PrepareTextureQueue();
            Finished = false;
        }

        private void PrepareTextureQueue()
        {
            _messageQueue.Clear();
            _messageQueue.Enqueue(CountdownStep.Ready);
            _messageQueue.Enqueue(CountdownStep.Go);
        }

        private void InstantiateCountdownItem(float time)
        {
            // Only one item exists at a time; the previous one is destroyed even if its animation
            // has not finished.
            DestroyCurrentCountdownItem();

            var step = _messageQueue.Dequeue();
            GetInfoForStep(step, out var message, out var color, out var sound);

            var countDownItemInstance = Instantiate(CountdownItemPrefab);
            countDownItemInstance.transform.SetParent(this.transform, false);
            // The name is built from the prefab object's ToString output plus the step.
            countDownItemInstance.transform.name = CountdownItemPrefab + "-" + step;
            // Moves the item to the first sibling position, so it draws behind this object's other
            // UI children.
            countDownItemInstance.transform.SetAsFirstSibling();
            _lastItemController = countDownItemInstance.GetComponent<CountdownItemController>();
            _lastItemController.Begin(message, color, time, sound);

            // Narrator says "Ready, Go!" when the "Ready" item appears.
            if (step == CountdownStep.Ready)
            {
                PlayNarratorReadyGo();
            }
        }

        // Plays the "Ready, Go!" narrator clip. Skips silently if no clip is available.
        private void PlayNarratorReadyGo()
        {
            var clip = NarratorAudio.GetClip(ReadyGoNarratorKey);
            if (clip == null)
            {
                return;
            }

            // The AudioSource is added lazily on first use and reused for later countdowns;
            // playOnAwake is cleared so it stays silent until Play is called.
            if (_narratorSource == null)
            {
                _narratorSource = gameObject.AddComponent<AudioSource>();
                _narratorSource.playOnAwake = false;
            }

            _narratorSource.clip = clip;
            _narratorSource.Play();
        }

        private void GetInfoForStep(CountdownStep step, out string message, out Color color, out AudioClip sound)
        {
            switch (step)
            {
                case CountdownStep.Ready:
                    message = ReadyKey.GetLocalizedText().ToUpper();
                    color = _readyColor;
                    sound = _countdownReadySound;
                    break;
                case CountdownStep.Go:
                    message = GoKey.GetLocalizedText().ToUpper();
                    color = _goColor;
                    sound = _countdownGoSound;
                    break;
                default:
                    // Any step other than Ready or Go throws, so new CountdownStep values need
                    // their own case.
                    throw new ArgumentOutOfRangeException(nameof(step), step, null);
            }
        }
        
        /// <summary>
        /// Called from Awake, so a fresh manager is idle with Finished set to true until
        /// BeginCountdown. Reset does not clear Skip.
        /// </summary>
        public void Reset()
        {
            DestroyCurrentCountdownItem();
            _messageQueue.Clear();
            _timeUntilNextItem = 0;
            Paused = false;
            Finished = true;
        }

        private void DestroyCurrentCountdownItem()
        {
            if (_lastItemController != null)
            {
                Destroy(_lastItemController.gameObject);
                _lastItemController = null;
            }
        }

        private void OnDestroy()
        {
            DestroyCurrentCountdownItem();
        }
    }
}
