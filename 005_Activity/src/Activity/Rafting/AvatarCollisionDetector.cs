/*
 * Holds inspector references to left and right hand capsule colliders, and Awake only runs the
 * base class setup.
 */
using General;
using UnityEngine;

namespace Activity.Rafting
{
    public class AvatarCollisionDetector : ValvotixMonoBehaviour
    {
        [SerializeField] private CapsuleCollider _leftHandCollider;
        [SerializeField] private CapsuleCollider _rightHandCollider;

        protected override void Awake()
        {
            base.Awake();
        }
    }
}
