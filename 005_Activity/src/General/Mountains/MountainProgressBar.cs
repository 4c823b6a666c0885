/*
 * Draws a mountain's climbing path as a polyline progress bar with two outline layers and a disc
 * at each camp position. RefreshPolyline takes outline colors from a MountainVisual in a parent
 * object and rebuilds the outlines and base line. It then replaces the discs, placing one at every
 * FractionPerCamp step along the path length. Each PathMarker records its fill threshold,
 * bar-local point and disc, and MountainPathUI reads them to spawn camp markers. Discs switch
 * between white and green as the fill passes their threshold and carry the bar's alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shapes;
using UI.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace General.Mountains
{
    [Serializable]
    public class PathMarker
    {
        /// <summary>
        /// Path fraction from 0 to 1 at which this camp sits; the disc counts as completed once the
        /// fill reaches it.
        /// </summary>
        [SerializeField] public float FillAmount;
        /// <summary>
        /// Position local to this bar's transform, as returned by GetPointAlongPath.
        /// </summary>
        [SerializeField] public Vector3 Point;
        [SerializeField] public Disc Marker;
    }
    
    public class MountainProgressBar : PolylineProgressBar
    {
        [SerializeField] private Mountain _mountain;
        
        private MountainVisual _mountainVisual;

        private readonly Color _markerColor = Color.white;
        private readonly Color _completedMarkerColor = new Color(21 / 255f, 177 / 255f, 111 / 255f);
        private readonly Color _progressBarColor = new Color(17 / 255f, 234 / 255f, 142 / 255f);
        private readonly Color _progressBarBack = new Color(29 / 255f, 62 / 255f, 48 / 255f);
        
        /// <summary>
        /// Disc diameter in local units; the radius is half of it.
        /// </summary>
        private const float MarkerSize = 0.12f;
        
        [FormerlySerializedAs("_pathMarkerPositions")]
        [SerializeField, HideInInspector]  private List<PathMarker> _pathMarkers = new List<PathMarker>();
        public List<PathMarker> PathMarkers => _pathMarkers;
        
        /// <summary>
        /// Created on the first PlaceMarkers call and parented to this object, then reused by later
        /// refreshes.
        /// </summary>
        [SerializeField, HideInInspector] private Transform _pathMarkerParent;

        private const float OutlineThickness = 0.45f;
        private const float InnerThickness = 0.3f;
        
        private const float ProgressBarThickness = 0.15f;
        
        /// <summary>
        /// Applies the current alpha to the marker discs as soon as the object wakes.
        /// </summary>
        private void Awake()
        {
            UpdateAlphas(Alpha);
        }

        public override void RefreshPolyline()
        {
            // Throws when no MountainVisual exists above this object, because the outline colors
            // come from it.
            _mountainVisual = GetComponentInParent<MountainVisual>();
            if (_mountainVisual == null)
            {
                throw new Exception("Could not find a mountain visual script in the parent object hierarchy");
            }

            _progressBarThickness = ProgressBarThickness;
            _fillColor = _progressBarColor;
            _backColor = _progressBarBack;
            
            // DestroyImmediate removes outline objects from the previous refresh, and it also
            // works in edit mode.
            foreach (var outline in _outlines.Where(o => o.PolyLineBar != null))
            {
                DestroyImmediate(outline.PolyLineBar.gameObject);
            }

            _outlines = new List<ProgressBarOutline>();
            
            // Adds the outer border outline first, then the inner main-color outline; both are
            // wider than the 0.15 fill bar.
            _outlines.Add(new ProgressBarOutline(_mountainVisual.BorderColor, OutlineThickness));
            _outlines.Add(new ProgressBarOutline(_mountainVisual.MainColor, InnerThickness));

            // Runs after the thickness, colors and outlines are set, so it draws with them.
            base.RefreshPolyline();
            
            foreach (var marker in _pathMarkers)
            {
                if (marker.Marker != null)
                {
                    DestroyImmediate(marker.Marker.gameObject);
                }
            }
            
            _pathMarkers = new List<PathMarker>();
            
            // Without a Mountain asset the bar is drawn with no camp discs.
            if (_mountain == null)
            {
                return;
            }
            
            var placeMarkerEvery = _mountain.FractionPerCamp;
            // For example, a FractionPerCamp of 0.25 places discs at 0.25, 0.5 and 0.75 of the
            // path length.
            PlaceMarkers(RefLine.points, placeMarkerEvery);
            
            foreach (var obj in GetComponentsInChildren<Transform>())
            {
                // Layer 5 is Unity's built-in UI layer; every child, including the new discs, is
                // moved onto it.
                obj.gameObject.layer = 5;
            }
        }
        
        private void PlaceMarkers(List<PolylinePoint> fullPath, float placeMarkerEvery)
        {
            var totalPathLength = GetTotalLineLength(fullPath);

            foreach (var marker in _pathMarkers)
            {
                if (marker.Marker != null)
                {
                    DestroyImmediate(marker.Marker.gameObject);
                }
            }

            _pathMarkers = new List<PathMarker>();
            
            if (_pathMarkerParent == null)
            {
                _pathMarkerParent = new GameObject("Path Markers").transform;
                _pathMarkerParent.parent = transform;
            }

            // A zero or negative step places no markers, which also keeps the loop below from
            // running forever.
            if (placeMarkerEvery > 0f)
            {
                // The loop stops before 1 and also skips values approximately equal to 1, so float
                // drift such as 0.99999 does not put a camp on the summit.
                for (var fillAmount = placeMarkerEvery; fillAmount < 1f && !Mathf.Approximately(fillAmount, 1f); fillAmount += placeMarkerEvery)
                {
                    var point = GetPointAlongPath(fullPath, totalPathLength, fillAmount);
                    // Same color rule as UpdateMarkerColors, but alpha is applied only when that
                    // method runs.
                    var markerColor = fillAmount > FillAmount ? _markerColor : _completedMarkerColor;
                    var disc = new GameObject("Marker").AddComponent<Disc>();
                    disc.transform.parent = _pathMarkerParent;
                    disc.transform.localPosition = point;
                    disc.Color = markerColor;
                    disc.Radius = MarkerSize/2f;
                    // Offset past the outline count so discs sort above the outline layers.
                    disc.SortingOrder = NumOutlines + 2;
                    
                    _pathMarkers.Add(new PathMarker()
                    {
                        Point = point,
                        FillAmount = fillAmount,
                        Marker = disc
                    });
                }
            }
        }

        /// <summary>
        /// Every fill change recolors the discs.
        /// </summary>
        protected override void UpdateFillAmount(float fillAmount)
        {
            base.UpdateFillAmount(fillAmount);
            
            UpdateMarkerColors();
        }

        private void UpdateMarkerColors()
        {
            foreach (var marker in PathMarkers)
            {
                // A disc is completed when its threshold is at or below the fill. At fill 0.5 the
                // 0.5 disc turns green and the 0.75 disc stays white.
                var markerColor = marker.FillAmount > FillAmount ? _markerColor : _completedMarkerColor;
                markerColor.a = Alpha;
                marker.Marker.Color = markerColor;
            }
        }

        /// <summary>
        /// Alpha changes recolor the discs too, because each disc carries the alpha in its color.
        /// </summary>
        protected override void UpdateAlphas(float alpha)
        {
            base.UpdateAlphas(alpha);
            
            UpdateMarkerColors();
        }
    }
}
