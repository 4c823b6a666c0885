/*
 * Base for reminders that register with the scene's ReminderSystem on Start and queue themselves
 * through it, limited by a per-reminder cooldown in Time.time. Subclasses override UpdateReminder,
 * Activate, Stop and IsPlaying.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.General.Reminders
{
    // No provisions for multiple players in the same instance!
    public class Reminder : ValvotixMonoBehaviour
    {
        [FindInScene] protected ReminderSystem ReminderSystem;

        [SerializeField] protected float Cooldown = 20;

        protected bool NotificationSentAtLeastOnce;
        protected float LastNotificationTime;

        public virtual bool IsPlaying => false;

        private bool IsOnCooldown => Time.time < LastNotificationTime + Cooldown;

        protected override void Start()
        {
            base.Start();
            
            ReminderSystem.RegisterReminder(this);
            // Backdating the last send by one cooldown lets the first EnqueueReminder go through
            // at once.
            LastNotificationTime = Time.time - Cooldown;
        }

        public virtual void UpdateReminder()
        {
        }

        public virtual void Activate()
        {
        }

        public virtual void Stop()
        {
        }
        
        public virtual void EnqueueReminder()
        {
            // With Cooldown 20 and a last send at 100 s, calls before 120 s are dropped, not
            // deferred.
            if (IsOnCooldown)
            {
                return;
            }
            
            ReminderSystem.EnqueueReminder(this);

            NotificationSentAtLeastOnce = true;
            LastNotificationTime = Time.time;
        }
    }
}
