/*
 * Moves its own transform's local position each frame to a smoothed offset of one tracked joint
 * from a reference joint on the InputManager skeleton. A joint position exactly equal to zero
 * counts as missing and is replaced by that joint's last nonzero reading, which starts at zero.
 */
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.UserInput
{
    public class JointRelativePositionInput : PositionInput
    {
        [SerializeField] private BodyPart _trackedJoint;
        [SerializeField] private BodyPart _relativeToJoint;
        [SerializeField] private float _lerpFactor = 4.5f;

        private Vector2 _prevJointPos;
        private Vector2 _prevRelativeJointPos;
        
        private void Update()
        {
            transform.localPosition = Value;
        }
        
        protected override Vector2 GetRawValue()
        {
            var jointPos = Singleton<InputManager>.Instance.Skeleton.GetPosition(_trackedJoint);
            var relativeJointPos = Singleton<InputManager>.Instance.Skeleton.GetPosition(_relativeToJoint);

            if (jointPos == Vector2.zero)
            {
                jointPos = _prevJointPos;
            }
            else
            {
                _prevJointPos = jointPos;
            }

            if (relativeJointPos == Vector2.zero)
            {
                relativeJointPos = _prevRelativeJointPos;
            }
            else
            {
                _prevRelativeJointPos = relativeJointPos;
            }

            return jointPos - relativeJointPos;
        }

        protected override Vector2 UpdateFilteredValue(Vector2 rawValue)
        {
            var result = GetRawValue();
            if (!Mathf.Approximately(_lerpFactor, 0f))
            {
                // t is deltaTime times the factor: at 60 fps a factor of 4.5 gives about 0.075,
                // closing 7.5% of the gap per frame. A factor near zero returns the unsmoothed
                // offset.
                result = Vector2.Lerp(PreviousValue, result, Time.deltaTime * _lerpFactor);
            }

            return result;
        }
    }
}
