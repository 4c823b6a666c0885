/*
 * Switches the cycling game in and out of a cooldown phase: StartCooldown queues a sound reminder,
 * fades in the cooldown overlay, widens the camera field of view and tells the message manager.
 * StopCooldown reverses each step and, when the fade ends, shows a banner telling the player to
 * start pedalling. Both return early if already in the requested state. The instruction reminder
 * is queued only on the first cooldown, after a delay.
 */
using Activity.Cycling.Controllers;
using Activity.General;
using Activity.General.Reminders;
using Cinemachine;
using DG.Tweening;
using General;
using General.Attributes;
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Cycling
{
    using ValvotixMonoBehaviour = global::General.ValvotixMonoBehaviour;

    public class CooldownController : ValvotixMonoBehaviour
    {
        [FindInScene]
        private CyclingActivityController _gameController;

        [SerializeField]
        private float _cooldownInstructionDelay = 5;
        [SerializeField]
        private Reminder _cooldownSound;
        [SerializeField]
        private Reminder _cooldownInstructionSound;
        [SerializeField]
        private Reminder _cooldownFinishSound;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private CinemachineVirtualCamera _vCam;

        private bool _coolingDown;
        private float targetFOV = 60;
        /// <summary>
        /// Degrees per second, so moving from 60 to 65 takes about a third of a second.
        /// </summary>
        private readonly float FOVSpeed = 15;

        private bool _firstCooldown = true;

        public bool CoolingDown => _coolingDown;

        protected override void Start()
        {
            base.Start();
            // _coolingDown starts false, so this call returns at once and the controller stays out
            // of cooldown.
            StopCooldown();
        }

        private void Update()
        {
            // Moves toward targetFOV each frame at a fixed rate, so Start and Stop only change the
            // target.
            _vCam.m_Lens.FieldOfView = Mathf.MoveTowards(_vCam.m_Lens.FieldOfView, targetFOV, Time.smoothDeltaTime * FOVSpeed);
        }

        public void StartCooldown()
        {
            if (_coolingDown)
                return;

            _cooldownSound.EnqueueReminder();
            
            if (_firstCooldown) 
            {
                // Invoke calls the method by name after the delay, whether or not cooldown has
                // ended by then.
                Invoke(nameof(DelayedCooldownInstruction), _cooldownInstructionDelay);
                _firstCooldown = false;
            }

            _canvasGroup.DOFade(1, 0.4f).SetEase(Ease.Flash);
            _coolingDown = true;
            targetFOV = 65;

            _gameController.MessageManager.SetIsInCooldown(true);
        }

        private void DelayedCooldownInstruction()
        {
            _cooldownInstructionSound.EnqueueReminder();
        }

        public void StopCooldown()
        {
            if (!_coolingDown)
                return;

            _cooldownFinishSound.EnqueueReminder();
            // The banner appears only when the fade-out completes, with text taken from
            // localization keys.
            _canvasGroup.DOFade(0, 0.3f).SetEase(Ease.InCirc).OnComplete(() => { BannerNotification.Notify("Cycling/BannerCooldownOver".GetLocalizedText(), "Cycling/BannerStartPedaling".GetLocalizedText(), 3); });
            _coolingDown = false;
            targetFOV = 60;

            _gameController.MessageManager.SetIsInCooldown(false);
        }
    }
}
