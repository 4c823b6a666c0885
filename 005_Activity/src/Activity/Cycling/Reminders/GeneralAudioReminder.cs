/*
 * Plays its assigned clip when activated and stops it when stopped. It counts as playing exactly
 * while that clip plays and has no trigger logic of its own.
 */
using Activity.General.Reminders;
using UnityEngine;

namespace Activity.Cycling.Reminders
{
    public class GeneralAudioReminder : Reminder
    {
        #region FIELDS
        [SerializeField]
        private AudioSource _audioSource;
        #endregion FIELDS

        public override bool IsPlaying => _audioSource.isPlaying;

        public override void Activate()
        {
            base.Activate();
            _audioSource.Play();
        }

        public override void Stop()
        {
            base.Stop();
            _audioSource.Stop();
        }
    }
}
