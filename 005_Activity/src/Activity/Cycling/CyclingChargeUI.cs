/*
 * Shows charge as a coloured fill bar and a whole-number percentage. It plays a sound and bounces
 * the icon when the charge crosses 25%, 50% or 80%. Start shows zero, then follows
 * ChargeController's update event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage; 
using General.Attributes;
using TMPro;
using Activity.Cycling.Reminders;
using DG.Tweening;

namespace Activity.Cycling
{
    public class CyclingChargeUI : global::General.ValvotixMonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _chargeText;
        [SerializeField]Image _chargeIcon;
        [SerializeField] ProceduralImage _chargeBar;
        [SerializeField] GeneralAudioReminder _quarterChargeSound;
        [SerializeField] GeneralAudioReminder _halfChargeSound;
        [SerializeField] GeneralAudioReminder _nearlyFullSound;
        [SerializeField] Gradient _chargeGradient;
        [FindInScene] ChargeController _chargeController;
        private float lastCharge;

        protected override void Start()
        {
            base.Start();
            SetCharge(0);
            _chargeController.ChargeUpdatedEvent += SetCharge;
        }

        public void SetCharge(float percent)
        {
            _chargeBar.fillAmount = percent;
            _chargeBar.color = _chargeGradient.Evaluate(percent);
            // percent is a 0..1 fraction; the text is floored, so 0.999 shows 99.
            _chargeText.text = Mathf.FloorToInt(percent * 100).ToString();
            

            // Thresholds fire only on an upward crossing compared with the previous value: going
            // from 0.2 to 0.55 plays both the quarter and half sounds in one call, while landing
            // exactly on 0.25 fires nothing.
            if (percent > 0.25f && lastCharge < 0.25f)
            {
                PlayChargeStateSound(_quarterChargeSound);
                Bounce();
            }

            if (percent > 0.50f && lastCharge < 0.50f)
            {
                PlayChargeStateSound(_halfChargeSound);
                Bounce();
            }

            if (percent > 0.80f && lastCharge < 0.80f)
            {
                PlayChargeStateSound(_nearlyFullSound);
                Bounce();
            }
            lastCharge = percent;

        }

        void Bounce()
        {
            _chargeIcon.transform.DOPunchScale(Vector3.one,1.30f, 10,1f);

        }

        void PlayChargeStateSound(GeneralAudioReminder sound)
        {
            sound.EnqueueReminder();
        }
    }
}
