/*
 * Scales the object back and forth between its starting scale and a target scale for a set number
 * of pulses, using chained tweens. Each tween calls Pulse when it completes, and Pulse flips the
 * direction and starts the next half. A pulse counts as done when its return half begins.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.General
{
    public class PulseEffect : MonoBehaviour
    {
        [SerializeField] private Vector3 _targetScale = Vector3.one;

        private Vector3 _defaultScale;
        private float _halfPulseDuration;
        private bool _isPulsingToTarget;
        private int _remainingPulses;
        private Tweener _tweener;

        public bool IsPulsing => _remainingPulses > 0;

        private void Awake()
        {
            _defaultScale = transform.localScale;
        }

        public void StartPulsing(int numberOfPulses, float pulseDuration)
        {
            _remainingPulses = numberOfPulses;
            _isPulsingToTarget = false;
            _halfPulseDuration = pulseDuration / 2f;

            // Trace for StartPulsing(2, 1): the scale grows, then shrinks (remaining 1), grows,
            // then shrinks (remaining 0); the last completion finds 0 and starts no tween, so the
            // object ends at its default scale.
            Pulse();
        }

        private void Pulse()
        {
            _isPulsingToTarget = !_isPulsingToTarget;

            if (_remainingPulses > 0)
            {
                var scaleTarget = _isPulsingToTarget ? _targetScale : _defaultScale;

                if (_tweener != null)
                    _tweener.Kill();

                _tweener = transform.DOScale(scaleTarget, _halfPulseDuration)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true)
                    .OnComplete(Pulse);
            }

            // The counter drops as the return half starts, so IsPulsing already reads false while
            // the final shrink is still running.
            if (!_isPulsingToTarget)
            {
                _remainingPulses--;
            }
        }

        public void StopPulsing()
        {
            if (!IsPulsing)
                return;

            _remainingPulses = 0;

            if (_tweener != null)
                _tweener.Kill();

            // Eases back to the default scale over half a pulse instead of snapping; this tween is
            // not stored in _tweener.
            transform.DOScale(_defaultScale, _halfPulseDuration)
                .SetEase(Ease.Linear)
                .SetUpdate(true);

            _isPulsingToTarget = false;
        }
    }
}
