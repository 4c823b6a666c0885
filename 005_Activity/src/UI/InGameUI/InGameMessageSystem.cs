/*
 * Shows queued in-game messages one at a time. Each frame, Update starts a display coroutine for
 * the message at the head of the queue, but only when none is running and the activity controller
 * allows messages. It then ages the messages still waiting and drops those that have expired. The
 * message being shown has already left the queue, so it cannot expire mid-display. HideMessage
 * clears the coroutine handle, and that cleared handle is what frees the slot for the next
 * message.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using General;
using General.Attributes;
using TMPro;
using DG.Tweening;
using System.Linq;

namespace UI.InGameUI
{
    public class InGameMessageSystem : ValvotixMonoBehaviour
    {
        [FindInScene]
        private global::Activity.BaseActivityController _activityController;

        #region Message Display Attributes
        [SerializeField]
        private TextMeshProUGUI _messageDisplay;

        [SerializeField]
        private CelebrationParticles _celebrationParticles;
        #endregion

        #region Message Queue Attributes
        /// <summary>
        /// First in, first out: index 0 is shown next.
        /// </summary>
        private List<InGameMessage> _messageQueue = new();
        #endregion

        private Coroutine _currentDisplayedMessage;
        public bool IsMessageCurrentlyDisplayed => _currentDisplayedMessage != null;

        protected override void Awake() {
            base.Awake();
            HideMessage();
        }

        public void AddMessageToQueue(InGameMessage message) {
            _messageQueue.Add(message);
            Debug.LogFormat("Added message to queue: {0}", message.Message);
        }

        private void Update() {
            // Display runs before aging, so a message taken off the queue this frame is not aged.
            UpdateDisplayedMessage();
            UpdateMessageQueue();
        }

        private void UpdateDisplayedMessage() {
            if (!_activityController.CanShowMessages) {
                return;
            }

            if (_currentDisplayedMessage == null && _messageQueue.Count > 0) {
                _currentDisplayedMessage = StartCoroutine(DisplayMessage(_messageQueue[0]));
                // Removed at once, so the shown message is no longer aged or filtered out.
                _messageQueue.RemoveAt(0);
            }
        }

        private void UpdateMessageQueue() {
            float deltaTime = Time.deltaTime;
            foreach (InGameMessage message in _messageQueue) {    
                message.UpdateExpireTime(deltaTime);
            }
            // Builds a new list of the unexpired messages every frame.
            _messageQueue = _messageQueue.Where(m => !m.Expired).ToList();
        }

        /// <summary>
        /// Displays a message over the course of its total display time, accounting for an intro and outro
        /// transition.
        /// </summary>
        private IEnumerator DisplayMessage(InGameMessage message) {
            _messageDisplay.enabled = true;
            _messageDisplay.text = message.Message;

            // Stops any running tween, such as the previous message's outro, before the new intro
            // starts.
            _messageDisplay.transform.DOKill();
            // Starts at 1.2 scale and eases down to 1 over 0.2 seconds. SetUpdate(true) makes the
            // tween ignore time scale, as the realtime waits do.
            _messageDisplay.transform.localScale = Vector3.one * 1.2f;
            _messageDisplay.transform.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutSine);

            if (message.Celebrate) {
                _celebrationParticles.PlayCelebration();
            }

            yield return new WaitForSecondsRealtime(message.DisplayTime);
            
            _messageDisplay.transform.DOKill();
            _messageDisplay.transform.DOScale(Vector3.one * 0.8f, 0.2f).SetUpdate(true).SetEase(Ease.InSine);

            // Matches the 0.2-second outro tween, so a DisplayTime of 3 keeps the text up for 3.2
            // seconds in real time.
            yield return new WaitForSecondsRealtime(0.2f);

            HideMessage();
        }

        private void HideMessage() {
            _messageDisplay.enabled = false;
            _currentDisplayedMessage = null;
        }
    }
}
