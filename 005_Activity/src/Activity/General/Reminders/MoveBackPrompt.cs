/*
 * Times how long PlayerTooClose stays set while the user is standing, using unscaled time. Once
 * that passes 1.5 seconds it asks the base class to enqueue it on every update. Activation plays
 * an audio cue and shows a localized banner, and Stop halts the cue.
 */
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;

namespace Activity.General.Reminders
{
    public class MoveBackPrompt : Reminder
    {
        [SerializeField] private AudioSource _moveBackCue;
        
        public bool PlayerTooClose;

        private const string MoveBackKey = "Reminders/MoveBack";

        private const float TimeBeforeMoveBackPrompt = 1.5f;
        private float _tooCloseTime;

        public override void UpdateReminder()
        {
            // While sitting the timer is neither advanced nor reset, so it resumes from its old
            // value when the user stands.
            if (Global.UserSettings.Stance.IsSitting())
            {
                return;
            }

            if (PlayerTooClose)
            {
                _tooCloseTime += Time.unscaledDeltaTime;
            }
            else
            {
                _tooCloseTime = 0;
            }
            

            if (_tooCloseTime > TimeBeforeMoveBackPrompt)
            {
                // This repeats every frame past the threshold; the base cooldown decides which
                // calls reach the queue.
                EnqueueReminder();
            }
        }

        public override void Activate()
        {
            base.Activate();
            
            _moveBackCue.Play();
            string notificationText = string.Empty;
            BannerNotification.Notify(MoveBackKey.GetLocalizedText(), notificationText, 6);
        }

        public override void Stop()
        {
            base.Stop();
            
            _moveBackCue.Stop();
        }
    }
}
