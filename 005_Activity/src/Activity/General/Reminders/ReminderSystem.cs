/*
 * Each UpdateComponent call lets every registered reminder update itself. It then starts the next
 * queued reminder only when none is playing and the activity's voice channel is not busy, so
 * reminders run one at a time behind other speech. Reminders register on their Start and queue
 * through EnqueueReminder. Leaving the in-game state stops a playing reminder and closes the
 * banner.
 */
using System.Collections.Generic;
using System.Linq;
using UI.General;
using UI.InGameUI;
using UnityEngine;

namespace Activity.General.Reminders
{
    // No provisions for multiple players in the same instance!
    public class ReminderSystem : ActivityUIComponent
    {
        private readonly List<Reminder> _registeredReminders = new List<Reminder>();
        /// <summary>
        /// No deduplication happens here, so one reminder can be queued more than once and is
        /// activated once per entry.
        /// </summary>
        private readonly Queue<Reminder> _reminders = new Queue<Reminder>();

        private Reminder _currentReminder;

        private bool _voiceRegistered;

        public override void UpdateComponent(BaseActivityController context)
        {
            base.UpdateComponent(context);

            if (!_voiceRegistered && context.VoiceChannel != null)
            {
                // This is registered only once, and it makes the channel report busy while a
                // reminder plays, so narrator clips wait for it.
                context.VoiceChannel.RegisterExternalVoice(() =>
                    _currentReminder != null && _currentReminder.IsPlaying);
                _voiceRegistered = true;
            }

            foreach (Reminder reminder in _registeredReminders)
            {
                reminder.UpdateReminder();
            }

            if (_currentReminder != null && _currentReminder.IsPlaying)
            {
                return;
            }

            if (context.VoiceChannel != null && context.VoiceChannel.IsBusy)
            {
                return;
            }

            if (!_reminders.Any())
            {
                return;
            }

            _currentReminder = _reminders.Dequeue();
            _currentReminder.Activate();
        }

        public override void InGameState_OutHook()
        {
            base.InGameState_OutHook();

            if (_currentReminder != null && _currentReminder.IsPlaying)
            {
                _currentReminder.Stop();
            }

            // The static close call is made only if a BannerNotification exists under this object.
            if (GetComponentInChildren<BannerNotification>() == null)
            {
                return;
            }

            BannerNotification.CloseNotification();
        }

        public void RegisterReminder(Reminder reminder)
        {
            _registeredReminders.Add(reminder);
        }

        public void EnqueueReminder(Reminder reminder)
        {
            _reminders.Enqueue(reminder);
        }
    }
}
