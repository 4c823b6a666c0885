using General;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// Uses late update to have camera smoothly follow an object at a position offset
    /// </summary>
    public class CameraFollow : ValvotixMonoBehaviour
    {
        [SerializeField] private Transform _followedTransform;
        [SerializeField] private Vector3 _positionOffset;
        
        private Vector3 _followVelocity;

        private void LateUpdate()
        {
            SetPosition();
        }

        /// <summary>
        /// A SmoothDamp time of 0.05 seconds follows closely but keeps small jitters out.
        /// </summary>
        private void SetPosition()
        {
            // The offset is in world space, so it does not rotate with the followed object.
            transform.position = Vector3.SmoothDamp(
                transform.position,
                _followedTransform.position + _positionOffset,
                ref _followVelocity,
                .05f);
        }
    }
}
