/*
 * Draws a progress bar along the path of a hidden reference Polyline. RefreshPolyline rebuilds one
 * PolylineWithCaps child for each outline entry, then a back track and a fill line, each with a
 * higher sorting order. FillAmount is passed on to the fill child, which trims its line to that
 * fraction of the path length. DoFade tweens Alpha so that every child's alpha follows.
 * RefreshPolyline must run first: without children, the fill setter drops the value and the alpha
 * update throws. ExecuteAlways lets all of this run in edit mode.
 */
using System.Collections.Generic;
using DG.Tweening;
using Shapes;
using UnityEngine;

namespace UI.General
{
    [ExecuteAlways]
    [RequireComponent(typeof(Polyline))]
    public class PolylineProgressBar : MonoBehaviour
    {
        /// <summary>
        /// Supplies only the path points; it is resolved lazily in Awake or RefreshPolyline.
        /// </summary>
        [HideInInspector][SerializeField] protected Polyline RefLine;
        
        [Header("Visual Properties")]
        [SerializeField] protected List<ProgressBarOutline> _outlines = new List<ProgressBarOutline>();
        [SerializeField] protected float _progressBarThickness = 0.2f;
        [SerializeField] protected Color _fillColor = Color.green;
        [SerializeField] protected Color _backColor = Color.green;
        
        private float _fillAmount;
        private float _alpha = 1f;

        protected float Alpha
        {
            get => _alpha;
            private set
            {
                // UpdateAlphas runs before the value is stored, so if it throws, Alpha keeps its
                // previous value.
                UpdateAlphas(value);
                _alpha = value;
            }
        }

        /// <summary>
        /// Serialized so the generated children stay referenced and the next RefreshPolyline can
        /// destroy them before rebuilding.
        /// </summary>
        [HideInInspector][SerializeField] private PolylineWithCaps _progressBar;
        [HideInInspector][SerializeField] private PolylineWithCaps _progressBarBack;
        
        public int NumOutlines => _outlines.Count;
        public Vector3 PathStartPoint => RefLine.points[0].point;
        public Vector3 PathEndPoint => RefLine.points[^1].point;
        /// <summary>
        /// Returns zero until RefreshPolyline has created the fill child.
        /// </summary>
        public Vector3 PathFillToPoint => _progressBar != null ? _progressBar.EndDiscPosition : Vector3.zero;
        public float FillAmount
        {
            get => _fillAmount;
            set => UpdateFillAmount(value);
        }

        private void Awake()
        {
            if (RefLine == null) RefLine = GetComponent<Polyline>();
            
            // the reference line only supplies the path, it is not drawn itself
            RefLine.enabled = false;
        }

        public virtual void RefreshPolyline()
        {
            if (RefLine == null) RefLine = GetComponent<Polyline>();
            
            if (_outlines.Count == 0)
            {
                Debug.LogWarning("Trying to generate a polyline but there are no outlines set");
                return;
            }

            var fullPathPoints = RefLine.points;
            
            for (var i = 0; i < _outlines.Count; i++)
            {
                var outline = _outlines[i];
                // handle destroying the polyline
                if (outline.PolyLineBar != null) 
                    DestroyImmediate(outline.PolyLineBar.gameObject);
                
                outline.PolyLineBar = new GameObject($"Polyline {i}").AddComponent<PolylineWithCaps>();
                outline.PolyLineBar.transform.parent = transform;
                // Outline i gets sorting order i, so with 2 outlines the layers are 0 and 1, the
                // back track is 2 and the fill is 3, drawn on top.
                outline.PolyLineBar.CreateElements(fullPathPoints, outline.Color, outline.Thickness, i);
            }

            if (_progressBarBack != null) DestroyImmediate(_progressBarBack.gameObject);
            if (_progressBar != null) DestroyImmediate(_progressBar.gameObject);

            _progressBarBack = new GameObject("FillBack").AddComponent<PolylineWithCaps>();
            _progressBarBack.transform.parent = transform;
            _progressBarBack.CreateElements(fullPathPoints, _backColor, _progressBarThickness, _outlines.Count);

            _progressBar = new GameObject("Fill").AddComponent<PolylineWithCaps>();
            _progressBar.transform.parent = transform;
            _progressBar.CreateElements(fullPathPoints, _fillColor, _progressBarThickness, _outlines.Count + 1);
            // Re-applies the stored progress, because a new PolylineWithCaps starts at a fill of 1
            // and would otherwise show a full bar.
            _progressBar.FillAmount = _fillAmount;
        }

        /// <summary>
        /// Sums the straight segment lengths; fewer than two points give 0. For example, (0,0,0),
        /// (3,0,0), (3,4,0) gives 3 + 4 = 7.
        /// </summary>
        public static float GetTotalLineLength(List<PolylinePoint> points)
        {
            var totalLength = 0f;

            for (var i = 1; i < points.Count; i++)
            {
                totalLength += Vector3.Distance(points[i].point, points[i - 1].point);
            }

            return totalLength;
        }

        /// <summary>
        /// Walks the segments, subtracting each one's length until the remaining distance fits,
        /// then moves that far along the segment. On the 7-unit path above, progress 0.5 gives 3.5:
        /// the first segment uses 3, and 0.5 along the second gives (3,0.5,0). A path with under
        /// two points returns Vector3.zero.
        /// </summary>
        protected Vector3 GetPointAlongPath(List<PolylinePoint> fullPath, float totalPathLength, float progressAlongPath)
        {
            if (progressAlongPath < 0 || progressAlongPath > 1) 
                throw new System.Exception("Invalid progress along path. Value must be between 0 and 1");

            var startPoint = Vector3.zero;
            
            var distanceToMove = totalPathLength * progressAlongPath;

            for (var i = 1; i < fullPath.Count; i++)
            {
                var point = fullPath[i];
                var lastPoint = fullPath[i - 1];

                var distBetween = Vector3.Distance(point.point, lastPoint.point);
                // With a strict less-than, a distance landing exactly on a vertex resolves in the
                // segment that ends there.
                if (distBetween < distanceToMove)
                {
                    distanceToMove -= distBetween;
                    continue;
                }

                startPoint = Vector3.MoveTowards(lastPoint.point, point.point, distanceToMove);

                break;
            }

            return startPoint;
        }

        #region Fill And Alpha

        protected virtual void UpdateFillAmount(float fillAmount)
        {
            // Before RefreshPolyline has run, the value is discarded and _fillAmount is not
            // updated either.
            if (_progressBar == null) return;
            
            _progressBar.FillAmount = fillAmount;
            _fillAmount = fillAmount;
        }

        public void DoFade(float targetAlpha, float duration)
        {
            // Starts from the current Alpha and ignores timeScale, so fades still play while
            // timeScale is zero.
            DOVirtual.Float(Alpha, targetAlpha, duration, v => Alpha = v).SetUpdate(true);
        }

        protected virtual void UpdateAlphas(float alpha)
        {
            foreach (var outline in _outlines)
            {
                // Every outline's PolyLineBar must already exist, meaning RefreshPolyline has run.
                outline.PolyLineBar.UpdateAlpha(alpha);
            }
            
            if (_progressBar == null || _progressBarBack == null) throw new System.Exception("Missing progress bar elements when updating alphas");
            
            _progressBarBack.UpdateAlpha(alpha);
            _progressBar.UpdateAlpha(alpha);
        }

        #endregion
    }
}
