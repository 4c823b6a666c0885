/*
 * Exposes four inspector-assigned transforms. Avatar.PlaceHandOnSide copies their positions onto
 * the hand and elbow IK targets of any side the player's settings leave out.
 */
using UnityEngine;

namespace Activity.Rafting
{
    public class AvatarRestPoints : MonoBehaviour
    {
        [SerializeField] private Transform _leftElbowRestPoint;
        [SerializeField] private Transform _leftHandRestPoint;

        [SerializeField] private Transform _rightElbowRestPoint;
        [SerializeField] private Transform _rightHandRestPoint;
        public Transform LeftElbowRestPoint => _leftElbowRestPoint;
        public Transform LeftHandRestPoint => _leftHandRestPoint;
        public Transform RightElbowRestPoint => _rightElbowRestPoint;
        public Transform RightHandRestPoint => _rightHandRestPoint;
    }
}
