/*
 * Tilts a child mesh to match the ground under its parent. Four downward rays start 2 units above
 * points ahead of, behind and to each side of the parent, and find the ground there. The slopes
 * front-to-back and left-to-right become pitch and roll, while yaw is copied from the parent. The
 * result is eased in from the previous rotation unless lerpRotation is false.
 */
using General;
using UnityEngine;

namespace Activity.SlalomNew
{
    public class PlayerGroundingMeshRotator : ValvotixMonoBehaviour
    {
        [SerializeField]
        private float _modelRotationLerpSpeed = 4f;
        private const float RayLength = 50;
        [SerializeField]
        private bool _showDebugPoints;
        private const float FwdPointDist = 1.2f;
        private const float BwdPointDist = 0.7f;
        private const float SidePointDist = 0.2f;

        public void UpdateModelRotation(LayerMask groundLayer, bool lerpRotation = true)
        {
            Quaternion base4Lerp = transform.localRotation;
            Vector3 fwdPoint = transform.parent.position + (transform.parent.forward * FwdPointDist);
            Vector3 bwdPoint = transform.parent.position - (transform.parent.forward * BwdPointDist);
            Vector3 leftPoint = transform.parent.position - (transform.parent.right * SidePointDist);
            Vector3 rightPoint = transform.parent.position + (transform.parent.right * SidePointDist);
            Ray fwdRay = new Ray(fwdPoint + (Vector3.up * 2), Vector3.down);
            Ray bwdRay = new Ray(bwdPoint + (Vector3.up * 2), Vector3.down);
            Ray leftRay = new Ray(leftPoint + (Vector3.up * 2), Vector3.down);
            Ray rightRay = new Ray(rightPoint + (Vector3.up * 2), Vector3.down);

            // A ray that misses leaves its sample point at the parent's height, so that side is
            // treated as level with the parent.
            if (Physics.Raycast(fwdRay, out RaycastHit fwdHit, RayLength, groundLayer))
                fwdPoint = fwdHit.point;
            if (Physics.Raycast(bwdRay, out RaycastHit bwdHit, RayLength, groundLayer))
                bwdPoint = bwdHit.point;
            if (Physics.Raycast(leftRay, out RaycastHit leftHit, RayLength, groundLayer))
                leftPoint = leftHit.point;
            if (Physics.Raycast(rightRay, out RaycastHit rightHit, RayLength, groundLayer))
                rightPoint = rightHit.point;

            // Vector3.Angle is unsigned, so the sign comes from which point is higher, and a
            // higher front point gives negative pitch. With a level parent, a front point 0.19
            // units higher over the 1.9-unit span gives about -5.7 degrees.
            float wantedX = Vector3.Angle(transform.parent.forward, (fwdPoint - bwdPoint));
            if (fwdPoint.y > bwdPoint.y)
                wantedX *= -1;
            // Roll follows the same rule: a lower right point gives a negative Z angle.
            float wantedZ = Vector3.Angle(transform.parent.right, (rightPoint - leftPoint));
            if (rightPoint.y < leftPoint.y)
                wantedZ *= -1;

            transform.eulerAngles = new Vector3(wantedX, transform.parent.eulerAngles.y, wantedZ);
            // The factor is speed times deltaTime, so 4 at 60 fps moves about 6.7% of the way each
            // frame.
            if (lerpRotation)
                transform.localRotation = Quaternion.Lerp(base4Lerp, transform.localRotation,
                    _modelRotationLerpSpeed * Time.deltaTime);
        }

        private void OnDrawGizmos()
        {
            if (!_showDebugPoints)
                return;

            Vector3 fwdPoint = transform.parent.position + (transform.parent.forward * FwdPointDist);
            Vector3 bwdPoint = transform.parent.position - (transform.parent.forward * BwdPointDist);
            Vector3 leftPoint = transform.parent.position - (transform.parent.right.normalized * SidePointDist);
            Vector3 rightPoint = transform.parent.position + (transform.parent.right.normalized * SidePointDist);

            Gizmos.color = new Color(0, 1, 0, .4f);
            Gizmos.DrawSphere(fwdPoint, .1f);
            Gizmos.DrawSphere(bwdPoint, .1f);
            Gizmos.DrawSphere(leftPoint, .1f);
            Gizmos.DrawSphere(rightPoint, .1f);
        }
    }
}
