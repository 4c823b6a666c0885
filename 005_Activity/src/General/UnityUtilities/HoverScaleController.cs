/*
 * Grows a UI element while the pointer is over it and shrinks it back when the pointer leaves.
 * Awake adds EventTrigger entries whose callbacks start DOTween scale tweens, and a press can
 * optionally snap the element straight back to its start size.
 */
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace General.UnityUtilities
{
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(RectTransform))]
    public class HoverScaleController : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Inside this class Time means this constant, hiding UnityEngine.Time.
        /// </summary>
        private const float Time = 0.15f;
        private Vector3 _growScale;
        
        [SerializeField, UsedImplicitly] private float _growthScale;
        [SerializeField, UsedImplicitly] private bool _resetGrowthOnClick;

        private Vector3 _startScale;

        protected override void Awake()
        {
            base.Awake();
            _startScale = GetComponent<RectTransform>().localScale;
            // Growth is relative to the start scale: a start of 1 and a _growthScale of 1.2 give
            // 1.2.
            _growScale = _startScale * _growthScale;

            // Setup event trigger
            var trigger = GetComponent<EventTrigger>();

            var pointerEnter = new EventTrigger.Entry() {eventID = EventTriggerType.PointerEnter};
            pointerEnter.callback.AddListener(SetGrow);
            trigger.triggers.Add(pointerEnter);

            var pointerExit = new EventTrigger.Entry() {eventID = EventTriggerType.PointerExit};
            pointerExit.callback.AddListener(SetRestore);
            trigger.triggers.Add(pointerExit);

            // The press entry is added only if _resetGrowthOnClick is set when Awake runs;
            // changing the flag later has no effect.
            if (!_resetGrowthOnClick) return;
            var pointerDown = new EventTrigger.Entry() {eventID = EventTriggerType.PointerDown};
            pointerDown.callback.AddListener(SetReset);
            trigger.triggers.Add(pointerDown);
        }

        private void Destroy()
        {
            GetComponent<EventTrigger>().triggers.Clear();
        }

        private void SetGrow(BaseEventData data)
        {
            AnimateScale(_growScale, Time);
        }

        private void SetRestore(BaseEventData data)
        {
            AnimateScale(_startScale, Time);
        }

        private void SetReset(BaseEventData data)
        {
            // A zero duration means no visible animation.
            AnimateScale(_startScale, 0);
        }

        private void AnimateScale(Vector3 to, float time)
        {
            // SetUpdate(true) runs the tween on unscaled time, so it still plays when timeScale is
            // zero.
            GetComponent<RectTransform>()
                .DOScale(to, time)
                .SetUpdate(true);
        }
    }
}
