/*
 * Tracks a battery charge from 0 to 1 that fills while the cyclist pedals and drains through Use.
 * Crossing 1 or 0 flips a charged state that raises events, starts or stops particles and fades
 * the motor sound in or out. Each change is clamped, reported to the game controller's message
 * manager, and shown through the charge visual's scale, the motor pitch and ChargeUpdatedEvent.
 * SetChargeDifficulty sets how long filling and draining take.
 */
using System;
using Activity.Cycling.Controllers;
using Activity.General;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine.Rendering;

namespace Activity.Cycling
{
    using UnityEngine;

    public class ChargeController : ValvotixMonoBehaviour
    {
        [FindInScene]
        private CyclingActivityController _gameController;

        /// <summary>
        /// Events start with empty handlers so Invoke works with no subscribers.
        /// </summary>
        public event Action FullyChargedEvent = () => { };
        public event Action ChargeEmptyEvent = () => { };
        public event Action<float> ChargeUpdatedEvent = (x) => { };


        [SerializeField]
        private Transform _chargeVisual;


        [SerializeField]
        private ParticleSystem _chargingUseParticles;

        [SerializeField]
        private AudioSource _motorSound;

        [SerializeField]
        private SoundEffectController _motorOnSound;
        [SerializeField] 
        private SoundEffectController _motorOffSound;

        /// <summary>
        /// Seconds of pedalling to fill from empty and seconds of use to drain from full; these
        /// defaults hold until SetChargeDifficulty runs.
        /// </summary>
        private float _chargeTime = 10;
        private float _useTime = 25;

        private readonly float _minChargeTime = 30;
        private readonly float _maxChargeTime = 60;
        private readonly float _minUseTime = 15;
        private readonly float _maxUseTime = 30;

        private readonly float _motorFullPitch = 1.83f;
        private readonly float _motorEmptyPitch = 1f;

        private CyclistController _cyclist;
        private float _currentCharge;
        private bool _isCharged;

        protected override void Awake()
        {
            base.Awake();

            _cyclist = GetComponentInParent<CyclistController>();
            // Shows the starting charge of 0: empty visual, base motor pitch and a
            // ChargeUpdatedEvent with 0.
            UpdateGraphics();
        }

        private void Update()
        {
            if (!_gameController.IsInGame)
                return;
            // Once charged, pedalling stops adding charge until Use brings it back to empty.
            if (_isCharged)
                return;
            
            if(_cyclist.GetPedalVelocity()>1)
                Charge(Time.deltaTime);
        }

        public void Charge(float time)
        {
            // With _chargeTime 10, each second of pedalling adds 0.1, so a full charge takes 10
            // seconds.
            _currentCharge += time / _chargeTime;

            // The state flip runs before the clamp, so a value above 1 still triggers it.
            if (_currentCharge >= 1f)
                SetChargeState(true);

            SetCharge(Mathf.Clamp(_currentCharge, 0, 1));
        }

        public void Use(float time)
        {
            _currentCharge -= time / _useTime;

            if (_currentCharge <= 0)
                SetChargeState(false);

            SetCharge(Mathf.Clamp(_currentCharge, 0, 1));
        }

        private void SetCharge(float newCharge)
        {
            _currentCharge = newCharge;

            _gameController.MessageManager.RegisterBatteryCharge(_currentCharge);

            UpdateGraphics();
        }

        private void UpdateGraphics()
        {
            float chargePercent = GetChargePercent();
            _chargeVisual.transform.localScale = new Vector3(1, chargePercent, 1);
            // Pitch rises linearly with charge, from 1 at empty to 1.83 at full.
            _motorSound.pitch = Mathf.Lerp(_motorEmptyPitch, _motorFullPitch, chargePercent);
            
            ChargeUpdatedEvent.Invoke(chargePercent);
        }

        private float GetChargePercent()
        {
            return _currentCharge;
        }

        private void SetChargeState(bool charged)
        {
            // Each branch runs only on a real change of state, so repeated calls with the same
            // value fire no events or sounds.
            if (charged && !_isCharged)
            {
                _isCharged = true;
                _chargingUseParticles.Play();
                FullyChargedEvent.Invoke();

                _motorSound.DOFade(1, 1f);
                _motorOnSound.Play();
            }


            if (!charged && _isCharged)
            {
                _isCharged = false;
                _chargingUseParticles.Stop();
                ChargeEmptyEvent.Invoke();
                _motorSound.DOFade(0, 1f);
                _motorOffSound.Play();
            }
        }

        public void StopMotorSound()
        {
            _motorSound.DOKill();
            _motorSound.Stop();
        }

        /// <summary>
        /// Sets the difficulty-specific charge and use-speed.
        /// </summary>
        public void SetChargeDifficulty(int difficulty, int minDifficulty, int maxDifficulty)
        {
            // Example: difficulty 3 in range 1 to 5 gives 0.5, so charging takes 45 s and draining
            // 22.5 s; Mathf.Lerp clamps progression outside 0 to 1.
            float progression = (float)(difficulty - minDifficulty) / (maxDifficulty - minDifficulty);

            _chargeTime = Mathf.Lerp(_minChargeTime, _maxChargeTime, progression);
            _useTime = Mathf.Lerp(_minUseTime, _maxUseTime, progression);
        }
    }
}
