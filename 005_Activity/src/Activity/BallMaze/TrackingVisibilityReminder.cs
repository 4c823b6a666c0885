/*
 * Queues a move-back reminder when a standing user's tracked hips sit too low, or nose too high,
 * for more than three seconds. When the reminder is activated, it plays a sound and shows a
 * localized banner. UpdateReminder keeps the running out-of-view time, and Activate and Stop start
 * and stop the sound.
 */
using Activity.General;
using Activity.General.Reminders;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;

namespace Activity.BallMaze
{
    public class TrackingVisibilityReminder : Reminder
    {
        [SerializeField]
        private AudioSource _moveBackSound;

        const float OutOfViewTimeThreshold = 3f;
        const float HipVisibilityThreshold = -0.995f;
        const float NoseVisibilityThreshold = 0.995f;
        private float _outOfViewTime;

        private PoseSkeleton SkeletonFiltered => InputManager.Instance.SkeletonFiltered;
        
        public override void UpdateReminder()
        {
            // For seated users, and on frames without an active pose, the accumulated time is left
            // untouched.
            if (Global.UserSettings.Stance.IsSitting()) return;
            
            if (!InputManager.Instance.Sensor.HasActivePose)
            {
                return;
            }

            var posRight = SkeletonFiltered.GetPosition(BodyPart.HipRight);
            var posLeft = SkeletonFiltered.GetPosition(BodyPart.HipLeft);
            var hipPos = (posLeft.y + posRight.y)/2;
            var nosePos = SkeletonFiltered.GetPosition(BodyPart.Nose);

            //hips or nose on the bottom of the screen!
            if (hipPos <= HipVisibilityThreshold || nosePos.y >= NoseVisibilityThreshold)
            {
                _outOfViewTime += Time.deltaTime;
            }
            else
            {
                // Any in-view frame resets the count, so only a continuous stretch of over 3 s
                // triggers the reminder.
                _outOfViewTime = 0;
            }

            // Past 3 s the reminder is enqueued on every call for as long as the condition lasts,
            // because nothing here resets the timer.
            if (_outOfViewTime > OutOfViewTimeThreshold)
            {
                EnqueueReminder();
            }
        }
        
        public override void Activate()
        {
            base.Activate();
            _moveBackSound.Play();
            
            var bannerText = "BallMaze/BannerMoveBack".GetLocalizedText();
            var bannerAdvice = string.Empty;
            BannerNotification.Notify(bannerText, bannerAdvice, 6f);
        }

        public override void Stop()
        {
            base.Stop();
            _moveBackSound.Stop();
        }
    }
}
