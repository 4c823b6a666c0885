/*
 * On Awake, sets the fence onto the ground. It casts two rays down from 10 units above the fence,
 * 3 units ahead and 3 units behind it. It then moves the fence to the midpoint of the two hits and
 * pitches it to match the slope between them.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class FenceGrounder : MonoBehaviour
    {
        private const float CastPoint = 3f;
        private const float RayLength = 50f;
        private void Awake()
        {
            Ground();
        }
        private void Ground()
        {
            var startPos = transform.position + transform.up * 10f;
            var ray1 = new Ray(startPos + transform.forward * CastPoint, -transform.up);
            var ray2 = new Ray(startPos - transform.forward * CastPoint, -transform.up);
            // A ray that misses leaves its point at Vector3.zero, and that point is still used for
            // the midpoint and the angle below.
            var rayPoint1 = Vector3.zero;
            var rayPoint2 = Vector3.zero;
            if (Physics.Raycast(ray1, out var rayHit, RayLength,
                SlalomEasyGameControl.GroundLayer))
            {
                rayPoint1 = rayHit.point;
            }
            if (Physics.Raycast(ray2, out var rayHit2, RayLength,
                SlalomEasyGameControl.GroundLayer))
            {
                rayPoint2 = rayHit2.point;
            }
            var diff = rayPoint1 - rayPoint2;
            var noYDiff = diff;
            noYDiff.y = 0f;
            // The angle between the hit line and its horizontal projection is the unsigned slope.
            // Hits 6 units apart horizontally with a 1-unit rise give about 9.5 degrees. The angle
            // is negated when the front hit is higher.
            var angle = Vector3.Angle(noYDiff, diff);
            if (rayPoint2.y < rayPoint1.y)
            {
                angle *= -1;
            }

            transform.localEulerAngles = new Vector3(angle, transform.localEulerAngles.y, 0f);
            transform.position = (rayPoint1 + rayPoint2) / 2;
        }
    }
}
