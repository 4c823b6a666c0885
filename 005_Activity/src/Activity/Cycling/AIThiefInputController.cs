/*
 * Drives an AI thief cyclist that pedals only while the reference cyclist is within a set range,
 * scaling its pedal speed by a curve sampled on their distance. Outside that range its velocity is
 * set to zero each loop.
 */
using Activity.General;
using General.PlayHistory;
using UnityEngine;

namespace Activity.Cycling
{
    public class AIThiefInputController : AICycleInputController
    {
        [SerializeField] float _rangeToPlayerBeforeMove = 10.0f;

        [SerializeField] AnimationCurve _speedScalingBasedOnDistance;
 
        protected override void DefaultBehaviourLoop()
        {
            base.DefaultBehaviourLoop();

            _cyclist.MaxVelocity = CalculateMaxVelocity();

            var maxPedalSpeed = _maxPedalSpeed;

            var differenceVector = _referenceCyclist.transform.position - transform.position;

            if (differenceVector.sqrMagnitude < _rangeToPlayerBeforeMove * _rangeToPlayerBeforeMove)   // if the thief is in range.
            {
                // Ratio of squared distances in 0..1: at range 10 and distance 5 it is 25/100 =
                // 0.25, so the curve is sampled on squared rather than linear distance.
                var scalar = differenceVector.sqrMagnitude / (_rangeToPlayerBeforeMove * _rangeToPlayerBeforeMove);

                Debug.Log("Moving with scale: " + scalar);

                _velocity = maxPedalSpeed * _speedScalingBasedOnDistance.Evaluate(scalar);
            }
            else
            {
                _velocity = 0.0f;
            }
        }

    }
}
