/*
 * Keeps this transform on the SplineFollower's position and turns it toward the follower's heading
 * with a smoothed, yaw-only rotation. Reset snaps both position and facing at once, and Start
 * applies it.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class FollowSplineTarget : ValvotixMonoBehaviour
    {
        [FindInScene]
        private SplineFollower _followedTarget;
        private const float LerpAmt = 5f;
        protected override void Start()
        {
            base.Start();
            Reset();
        }
        public void UpdateFollowPosition()
        {
            transform.position = _followedTarget.transform.position;
            //Only face towards forward and up on horizontal plane
            var prevRot = transform.rotation;
            transform.LookAt(_followedTarget.transform.position + _followedTarget.transform.forward, Vector3.up);
            var nextRot = transform.rotation;
            // Zeroing x and z leaves only the y and w parts, which is what restricts the facing to
            // the horizontal plane.
            nextRot.x = 0f;
            nextRot.z = 0f;
            // The blend factor is 5 times deltaTime, about 0.083 at 60 fps, so each frame covers
            // roughly 8% of the remaining turn. Lerp clamps the factor at 1 on long frames.
            transform.rotation = Quaternion.Lerp(prevRot, nextRot, LerpAmt * Time.deltaTime);
        }
        public void Reset()
        {
            transform.position = _followedTarget.transform.position;
            transform.LookAt(_followedTarget.transform.position + _followedTarget.transform.forward, Vector3.up);
        }
    }
}
