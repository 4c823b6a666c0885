using Activity.General;
using Activity.General.Reminders;
using Assets.Scripts.General.Utilities;
using General.Attributes;
using General.Extensions;
using General.Utilities;
using UnityEngine;

namespace Activity.Cycling.Reminders
{
    public class RaiseKneeReminder : Reminder
    {
        #region FIELDS
        [SerializeField]
        private AudioSource _raiseKneeSound;
        [SerializeField]
        private float _tooLowSpeedThreshold = 5;
        [SerializeField]
        private float _timeAtLowSpeedBeforeReminder = 5;
        
        [FindInScene]
        private PlayerCycleInputController _playerCyclist;
        [FindInScene]
        private KneeVisibilityReminder _kneeVisibility;
	
        private float _lastDataPointEnteredTime;
        private float _timeSpentAtLowSpeed;
        /// <summary>
        /// The window length of 10 matches AverageDataPoints, but the two are separate values.
        /// </summary>
        private readonly MovingAverage _speedAverage = new(10);
        #endregion FIELDS
        #region PROPERTIES
        
        // The number of speed samples the average is taken over.
        private const int AverageDataPoints = 10;

        // This is the time over which of we are taking the average.
        // Therefore, if we have 10 datapoints over 5 seconds, then every 0.5 seconds we have a data point.
        private const float AverageTimeWindow = 5f;

        /// <summary>
        /// 5 seconds over 10 samples gives one sample every 0.5 seconds, so the average covers
        /// about the last 5 seconds.
        /// </summary>
        private const float TimePerDataPoint = AverageTimeWindow / AverageDataPoints;
        
        public override bool IsPlaying => _raiseKneeSound.isPlaying;
        #endregion PROPERTIES

        protected override void Start()
        {
            base.Start();
            
            // Moves the first reminder half a cooldown later, so the average has filled before any
            // nagging.
            var initialAnnouncementDelay = Cooldown / 2f;
            
            // Enough information to know if the player is moving, after a few seconds.
            LastNotificationTime += initialAnnouncementDelay;
        }

        public override void UpdateReminder()
        {
            // Don't nag player if they can't see their knees, they will already have a specific reminder for thiss.
            if (!_kneeVisibility.IsVisible)
            {
                // Time counted at low speed resets while the knees are out of view, so after they
                // return the full wait must pass again.
                _timeSpentAtLowSpeed = 0;
                return;
            }
            
            if (Time.time - _lastDataPointEnteredTime > TimePerDataPoint)
            {
                _lastDataPointEnteredTime = Time.time;
                _speedAverage.AddObservation(_playerCyclist.GetCyclist().Velocity);
            }

            // Samples are taken every 0.5 seconds, but low-speed time builds every frame from the
            // latest average.
            if (_speedAverage.Average < _tooLowSpeedThreshold)
            {
                _timeSpentAtLowSpeed += Time.deltaTime;
            }
            else
            {
                _timeSpentAtLowSpeed = 0;
            }

            if (_timeSpentAtLowSpeed > _timeAtLowSpeedBeforeReminder)
            {
                EnqueueReminder();
            }
        }

        public override void Activate()
        {
            base.Activate();
            _raiseKneeSound.Play();
            BannerNotification.Notify("Cycling/BannerKeepLiftingKnees".GetLocalizedText(), "", 6f);
        }

        public override void Stop()
        {
            base.Stop();
            _raiseKneeSound.Stop();
        }
    }
}
