/*
 * Plays a one-off audio prompt if the player hasn't changed lanes within TriggerTime. The timer
 * builds up in UpdateReminder until it passes that limit, and then the reminder is enqueued. Once
 * ReportHasChangedLanes has been called, the check stops for good, since nothing resets the flag.
 */
using Activity.General.Reminders;
using UnityEngine;

namespace Activity.Cycling.Reminders
{
    public class ChangeLaneReminder : Reminder
    {
        #region FIELDS
        [SerializeField]
        private AudioSource _reminderSource;

        private bool _hasChangedLanes;
        private float _timer;
        #endregion FIELDS
        #region PROPERTIES

        private const float TriggerTime = 15f;
        #endregion PROPERTIES
        public override void UpdateReminder()
        {
            if (_hasChangedLanes || NotificationSentAtLeastOnce)
            {
                return;
            }

            // Uses scaled time, so the 15 second count pauses while the game is paused.
            _timer += Time.deltaTime;
            if (_timer < TriggerTime)
            {
                return;
            }
            
            EnqueueReminder();
        }

        public void ReportHasChangedLanes()
        {
            _hasChangedLanes = true;
        }

        public override void Activate()
        {
            base.Activate();
            _reminderSource.Play();
        }

        public override void Stop()
        {
            base.Stop();
            _reminderSource.Stop();
        }
        
        public override bool IsPlaying => _reminderSource.isPlaying;
    }
}
