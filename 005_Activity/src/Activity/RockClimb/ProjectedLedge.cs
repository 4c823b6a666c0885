/*
 * A ledge whose grab edge follows a LineRenderer. An editor command samples points between two
 * markers, projects each onto surfaces along the object's forward axis, and stores them in the
 * line. At runtime, positions along the edge are interpolated between those stored points.
 * Progress along the edge is measured only by the x coordinate between the two markers.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb
{
    public class ProjectedLedge : Ledge
    {
        [SerializeField]
        private LineRenderer _line;

        [SerializeField]
        private Transform _ledgeStart;
        [SerializeField]
        private Transform _ledgeEnd;
        [SerializeField]
        private float _distancePerLineNode = 0.1f;
        [SerializeField]
        private float _projectionPointNormalOffset = 0.1f;
        [SerializeField]
        private LayerMask _projectionSurface;

        public Transform LedgeStart => _ledgeStart;

        public Transform LedgeEnd => _ledgeEnd;

        [ContextMenu("Generate Ledge")]
        public void CreateLedge() {
            Vector3 newLedgeAngle = LedgeEnd.position - LedgeStart.position;
            // One point per _distancePerLineNode, rounded up; e.g. a 1.05-unit span at 0.1 spacing
            // gives 11 points. Points sit at i/count of the span, so the last one falls one step
            // short of the end marker.
            int totalNumberOfPoints = Mathf.CeilToInt(newLedgeAngle.magnitude / _distancePerLineNode);

            _line.positionCount = totalNumberOfPoints;

            float percentagesPerNode = 1/((float)totalNumberOfPoints);
            for (int i = 0; i < totalNumberOfPoints; i++) {
                Vector3 pos = Vector3.Lerp(_ledgeStart.position, _ledgeEnd.position, percentagesPerNode * i);

                // Calculate position on terrain
                if (Physics.Raycast(new Ray(pos, transform.forward), out RaycastHit hit, 999,
                    (int)_projectionSurface)) {
                    // A hit moves the point onto the surface and lifts it off along the surface
                    // normal; with no hit within 999 units, the straight-line point is kept.
                    pos = hit.point;
                    pos += hit.normal * _projectionPointNormalOffset;
                    
                }

                // Stored relative to the line's own transform.
                _line.SetPosition(i, _line.transform.InverseTransformPoint(pos));
            }
        }

        public override Vector3 GetPositionAlongEdge(float percent) {
            return GetPositionOnLineByPercent(percent);
        }

        public override float GetProgressAlongEdge(Vector3 pos) {
            Vector3 start = LedgeStart.position;
            Vector3 end = LedgeEnd.position;
            // Only x is compared, so the ledge is treated as running left to right; positions
            // beyond either marker clamp to 0 or 1.
            return Mathf.Clamp(Mathf.InverseLerp(start.x, end.x, pos.x), 0, 1);
        }

        public override Vector3 ClampPositionToLedge(Vector3 pos) {
            return GetPositionAlongEdge(GetProgressAlongEdge((pos)));
        }

        protected Vector3 GetPositionOnLineByPercent(float percent) {
            Vector3 pointPos;
            percent = Mathf.Clamp(percent, 0, 1);

            // Scales percent by the point count; e.g. 11 points at 0.5 gives 5.5, which blends
            // points 5 and 6 halfway.
            float prodOfTotalIndexesWithPercentage = _line.positionCount * percent;
            int indexOfPointBeforePercentage = Mathf.FloorToInt(prodOfTotalIndexesWithPercentage);
            // At or past the last index there is no next point, so the last stored point is
            // returned as is.
            if (indexOfPointBeforePercentage >= _line.positionCount - 1) {
                indexOfPointBeforePercentage = _line.positionCount - 1;
            }
            Vector3 pointA = _line.GetPosition((indexOfPointBeforePercentage));
            
            if (indexOfPointBeforePercentage >= _line.positionCount - 1) {
                pointPos = pointA;
            }
            else {
                Vector3 pointB = _line.GetPosition(indexOfPointBeforePercentage + 1);
                float localPercentage = (prodOfTotalIndexesWithPercentage - indexOfPointBeforePercentage);
                pointPos = Vector3.Lerp(pointA, pointB, localPercentage);
            }

            // Stored positions are local to the line when it is not in world space, so they are
            // converted to world space before returning.
            if (!_line.useWorldSpace) {
                pointPos = _line.transform.TransformPoint(pointPos);
            }

            return pointPos;
        }
    }
}
