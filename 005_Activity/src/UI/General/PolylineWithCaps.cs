/*
 * Draws one path as a Shapes Polyline with round Disc caps at both ends, and can shorten the line
 * to a fraction of its length. On the first call, CreateElements makes the line and discs as
 * styled children; UpdatePolyline then places them on the points. Later calls reuse the existing
 * children and keep their first colour, thickness and order. Setting FillAmount cuts the stored
 * full path at that fraction of its length, draws only that part, and moves the end disc to the
 * cut.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;

namespace UI.General
{
    [System.Serializable]
    public class PolylineWithCaps : MonoBehaviour
    {
        [SerializeField] private Polyline _polyLine;
        [SerializeField] private Disc _startDisc;
        [SerializeField] private Disc _endDisc;
        
        /// <summary>
        /// Holds the full path; fills are always cut from this, never from the shortened line.
        /// </summary>
        [SerializeField] private List<PolylinePoint> _points;
        
        /// <summary>
        /// Starts at 1, so an element reads as full until a fill is set.
        /// </summary>
        private float _fillAmount = 1f;
        
        public Vector3 EndDiscPosition => _endDisc.transform.position;
        public float FillAmount
        {
            get => _fillAmount;
            set
            {
                _fillAmount = value;
                UpdateFill(value);
            }
        }
        
        public void CreateElements(List<PolylinePoint> points, Color color, float thickness, int renderOrder)
        {
            _points = points;
            
            if (_polyLine == null)
            {
                _polyLine = new GameObject("Line").AddComponent<Polyline>();
                _polyLine.transform.parent = transform;
                
                _polyLine.Color = color;
                _polyLine.Thickness = thickness;
                _polyLine.Closed = false;
                _polyLine.SortingOrder = renderOrder;
            }

            if (_startDisc == null)
            {
                _startDisc = new GameObject("StartDisc").AddComponent<Disc>();
                _startDisc.transform.parent = transform;
                
                _startDisc.Color = color;
                // Half the thickness, so each disc is as wide as the line and rounds off its end.
                _startDisc.Radius = thickness / 2;
                _startDisc.SortingOrder = renderOrder;
            }

            if (_endDisc == null)
            {
                _endDisc = new GameObject("EndDisc").AddComponent<Disc>();
                _endDisc.transform.parent = transform;
                
                _endDisc.Color = color;
                _endDisc.Radius = thickness / 2;
                _endDisc.SortingOrder = renderOrder;
            }
            
            UpdatePolyline(points);
        }

        public void UpdatePolyline(List<PolylinePoint> points)
        {
            _points = points;
            _polyLine.SetPoints(points);
            
            // Positions are local, so the points are treated as being in this object's space; an
            // empty list throws here.
            _startDisc.transform.localPosition = points[0].point;
            _endDisc.transform.localPosition = points[^1].point;
        }

        private void UpdateFill(float fillAmount)
        {
            // Reads _fillAmount, which the setter assigns just before calling, so it equals the
            // parameter.
            var totalPathLength = PolylineProgressBar.GetTotalLineLength(_points);
            
            if (_fillAmount > 0)
            {
                _polyLine.enabled = true;

                // For example, a 7-unit path at fill 0.5 gives a 3.5-unit line.
                var fillLength = totalPathLength * _fillAmount;
                var fillPoints = GetProgressBarPoints(_points, fillLength);
                _polyLine.SetPoints(fillPoints);
                _endDisc.transform.localPosition = fillPoints[^1].point;
            }
            else
            {
                // At zero or below, the line is hidden and the end disc sits on the start disc,
                // leaving a single dot.
                _polyLine.enabled = false;
                _endDisc.transform.localPosition = _startDisc.transform.localPosition;
            }
        }
        
        /// <summary>
        /// Keeps whole segments while they fit, then adds one cut point. For (0,0,0), (3,0,0),
        /// (3,4,0) and a length of 3.5, the result is (0,0,0), (3,0,0), (3,0.5,0).
        /// </summary>
        private List<PolylinePoint> GetProgressBarPoints(List<PolylinePoint> fullPath, float fillLength)
        {
            var fillPoints = new List<PolylinePoint>();

            fillPoints.Add(fullPath[0]);
            
            for (var i = 1; i < fullPath.Count; i++)
            {
                var point = fullPath[i];
                var lastPoint = fullPath[i - 1];

                var pointDist = Vector3.Distance(point.point, lastPoint.point);
                if (pointDist < fillLength)
                {
                    fillLength -= pointDist;
                    fillPoints.Add(point);
                    continue;
                }

                var pointToAdd = Vector3.MoveTowards(lastPoint.point, point.point, fillLength);

                var newPoint = new PolylinePoint(pointToAdd);
                
                fillPoints.Add(newPoint);
                
                break;
            }

            return fillPoints;
        }

        public void UpdateAlpha(float alpha)
        {
            // Keeps the line's RGB and gives the discs that same colour with the new alpha.
            var c = _polyLine.Color;
            c.a = alpha;
            _polyLine.Color = c;

            _startDisc.Color = c;
            _endDisc.Color = c;
        }
    }
}
