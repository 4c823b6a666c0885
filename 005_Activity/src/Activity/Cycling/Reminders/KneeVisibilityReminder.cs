/*
 * Warns a standing player when their knees have stayed low in the filtered skeleton for more than
 * three seconds. Each update sets IsVisible and adds up out-of-view time. Past the threshold the
 * reminder is enqueued, and Activate plays a sound and shows a banner. RaiseKneeReminder reads
 * IsVisible to hold back its own prompt.
 */
using Activity.General;
using Activity.General.Reminders;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;

namespace Activity.Cycling.Reminders
{
    public class KneeVisibilityReminder : Reminder
    {
        #region FIELDS
        [SerializeField]
        private AudioSource _moveBackSound;

        private float _outOfViewTime;
        #endregion FIELDS
        
        #region PROPERTIES
        private const float OutOfViewTimeThreshold = 3f;

        private const float KneeVisibilityThreshold = -1f;
        public bool IsVisible { get; private set; }

        public override bool IsPlaying => _moveBackSound.isPlaying;
        #endregion PROPERTIES

        public override void UpdateReminder()
        {
            // Sitting players are skipped entirely, so IsVisible and the out-of-view timer keep
            // their last values.
            if (Global.UserSettings.Stance.IsSitting())
            {
                return;
            }
            
            if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
            {
                // Don't use this script if we have a sensor not working.
                return;
            }
            
            Vector2 rightKnee = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeRight);
            Vector2 leftKnee = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeLeft);

            // Knees are judged by their average height, so a low knee can be offset by the other:
            // left at -1.4 and right at -0.4 average -0.9, which is above -1, so they count as
            // visible.
            if ((leftKnee.y + rightKnee.y) / 2f <= KneeVisibilityThreshold)
            {
                IsVisible = false;
                _outOfViewTime += Time.deltaTime;
            }
            else
            {
                // Knees are visible.
                IsVisible = true;
                // A single visible frame resets the count, so the three seconds must be
                // continuous.
                _outOfViewTime = 0f;
            }
            
            // If we haven't seen our knees for a minimum amount of time, remind the player.
            if (_outOfViewTime > OutOfViewTimeThreshold)
            {
                EnqueueReminder();
            }
        }

        public override void Activate()
        {
            base.Activate();
            _moveBackSound.Play();
            BannerNotification.Notify("Cycling/BannerMoveBack".GetLocalizedText(), "Cycling/BannerCantSeeKnees".GetLocalizedText(), 6f);
        }

        public override void Stop()
        {
            base.Stop();
            _moveBackSound.Stop();
        }
    }
}
