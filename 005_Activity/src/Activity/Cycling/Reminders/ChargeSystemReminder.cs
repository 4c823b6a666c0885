/*
 * Plays the charge system instruction once, _delay seconds after activation. UpdateReminder
 * enqueues it until a notification has gone out. Activate starts a coroutine that waits before
 * playing, and Stop cancels both the coroutine and the sound. The waiting period counts as
 * playing.
 */
using System.Collections;
using Activity.General.Reminders;
using UnityEngine;

namespace Activity.Cycling.Reminders
{
    public class ChargeSystemReminder : Reminder
    {
        #region FIELDS
        [SerializeField]
        private AudioSource _chargeSystemInstructionSound;
        [SerializeField]
        private float _delay = 4f;

        private bool _activatedAndDelayed;
        private Coroutine _playSoundCoroutine;
        #endregion FIELDS
        #region PROPERTIES

        /// <summary>
        /// True from activation until the sound ends, so the silent wait before playback also
        /// counts as playing.
        /// </summary>
        public override bool IsPlaying => _activatedAndDelayed || _chargeSystemInstructionSound.isPlaying;
        #endregion PROPERTIES

        // Need to override this for this specific reminder.
        protected override void Start()
        {
            base.Start();
            
            // Starting LastNotificationTime at the end of the delay. Meaning we want to include the delay in the cooldown. Otherwise
            // we can end up play the sound twice.
            LastNotificationTime += _delay;
        }
        
        public override void UpdateReminder()
        {
            if (NotificationSentAtLeastOnce)
            {
                return;
            }
            
            EnqueueReminder();
        }

        public override void Activate()
        {
            base.Activate();

            _playSoundCoroutine = StartCoroutine(PlaySoundDelayed(_delay));
        }

        private IEnumerator PlaySoundDelayed(float delay)
        {
            _activatedAndDelayed = true;
            
            yield return new WaitForSeconds(delay);
            
            _chargeSystemInstructionSound.Play();
            
            _activatedAndDelayed = false;
        }

        public override void Stop()
        {
            base.Stop();

            if (_playSoundCoroutine != null)
            {
                StopCoroutine(_playSoundCoroutine);
            }

            // The flag must be cleared here because a stopped coroutine never reaches its own
            // reset line. Without this, IsPlaying would stay true.
            _activatedAndDelayed = false;
            
            _chargeSystemInstructionSound.Stop();
        }
    }
}
