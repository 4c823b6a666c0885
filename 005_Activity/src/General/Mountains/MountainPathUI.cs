/*
 * Builds and updates the overlay for a mountain climb. The overlay shows the progress bar, a base
 * camp marker at the path start, one camp marker per path marker on the bar, a summit marker at
 * the end, and a climber at the current fill point. Generate creates the markers from scratch and
 * must run before UpdateProgress, which reads _summit and _campMarkers to refresh times, dates and
 * the next camp. Camp markers are matched to mountain.CurrentState.Camps by index. SetVisible
 * fades the overlay and the bar together.
 */
using System.Collections.Generic;
using DG.Tweening;
using Shapes;
using UI.General;
using UnityEngine;

namespace General.Mountains
{
    public class MountainPathUI : MonoBehaviour
    {
        [SerializeField] private MountainProgressBar _progressBar;
        [SerializeField] private MountainMarker _markerPrefab;
        [SerializeField] private CanvasGroup _markersParent;
        [SerializeField] private MountainPathClimber _climber;
        
        [SerializeField] private CanvasGroup _canvasGroup;
        
        public Transform ProgressBarTransform => _progressBar != null ? _progressBar.transform : null;
        private MountainMarker _baseCamp;
        private MountainMarker _summit;
        
        /// <summary>
        /// Converts the bar's local path end to world space, so the result reflects any scaling on
        /// the bar transform.
        /// </summary>
        public Vector3 SummitWorldPosition => _progressBar.transform.TransformPoint(_progressBar.PathEndPoint);

        public void Generate(Color mainColor, Color borderColor, MountainStateAndData mountain, float fillAmount)
        {
            // Color is a struct, so only the local copy passed to the climber and markers gets 80%
            // alpha; the caller's color is unchanged.
            mainColor.a = 0.8f;
            _climber.SetColors(mainColor, borderColor);
            SpawnMarkers(mainColor, borderColor, mountain, fillAmount);
            PlaceClimber();
            // A finished climb hides the base camp, the bar and every camp marker, leaving the
            // summit and the climber.
            if (fillAmount >= 1f)
            {
                _baseCamp.gameObject.SetActive(false);
                _progressBar.gameObject.SetActive(false);
                foreach (var camp in _campMarkers)
                    camp.gameObject.SetActive(false);
            }
        }

        private List<MountainMarker> _campMarkers = new List<MountainMarker>();
        
        private void SpawnMarkers(Color mainColor, Color borderColor, MountainStateAndData mountain,
            float fillAmount)
        {
            ClearExistingMarkers();

            var startPoint = _progressBar.PathStartPoint;
            var endPoint = _progressBar.PathEndPoint;
            var markers = _progressBar.PathMarkers;

            // The base camp and summit are not added to _campMarkers; ClearExistingMarkers
            // destroys them separately.
            _baseCamp = SpawnMarker(startPoint, MountainMarker.MarkerType.BaseCamp, mainColor, borderColor);
            _baseCamp.SetStartDate(mountain.CurrentState.StartTime);
            
            bool hasSpawnedNext = false;
            for (int i = 0; i < markers.Count; i++)
            {
                var marker = markers[i];
                var spawnedMarker = SpawnMarker(marker.Point, MountainMarker.MarkerType.Camp, mainColor, borderColor);
                // Camps are numbered from 1, so the first path marker is camp 1.
                spawnedMarker.SetCamp(i + 1, _progressBar.PathMarkers[i]);
                _campMarkers.Add(spawnedMarker);
                
                // Only the first camp whose threshold lies beyond the current fill becomes the
                // next target; every other camp is hidden at once. For example, with thresholds
                // 0.25/0.5/0.75 and fill 0.4, camp 2 is next and camps 1 and 3 are hidden.
                if (!hasSpawnedNext && marker.FillAmount > fillAmount)
                {
                    spawnedMarker.SetIsNextMarker(true);
                    hasSpawnedNext = true;
                }
                else
                {
                    spawnedMarker.SetVisible(false, 0);
                }
            }

            _summit = SpawnMarker(endPoint, MountainMarker.MarkerType.Summit, mainColor, borderColor);
            _summit.SetAltitude(mountain.Mountain.Elevation);
        }

        private MountainMarker SpawnMarker(Vector3 localPos, MountainMarker.MarkerType type, Color mainColor, Color borderColor)
        {
            var marker = Instantiate(_markerPrefab, _markersParent.transform);
            marker.SetTitleContent(type);
            // Positions are bar-local and are converted to world space once. Markers live under
            // _markersParent, so moving the bar later does not move them.
            marker.transform.position = _progressBar.transform.TransformPoint(localPos);
            marker.SetColors(mainColor, borderColor);
            return marker;
        }

        public void UpdateProgress(float fillAmount, MountainStateAndData mountain)
        {
            // The fill is set before PlaceClimber so the climber is placed against the new fill.
            _progressBar.FillAmount = fillAmount;
            
            PlaceClimber();
            
            var totalMinutesClimbTime = mountain.Mountain.ClimbingTime;
            // Gives the minutes already climbed. For example, a 600-minute climb at fill 0.35
            // gives 210, so the summit shows ceil(600 - 210) = 390 minutes away.
            var totalMinFillProgress = totalMinutesClimbTime * fillAmount;
            
            if (fillAmount >= 1f)
            {
                _summit.SetDateReached(mountain.CurrentState.EndTime);
            }
            else
            {
                _summit.SetMinAway(Mathf.CeilToInt(totalMinutesClimbTime - totalMinFillProgress));
            }
            
            var hasSetNextMarker = false;
            for (int i = 0; i < _campMarkers.Count; i++)
            {
                var markerToUpdate = _campMarkers[i];
                // Camp i counts as reached once the fill reaches its threshold. Its date comes
                // from CurrentState.Camps[i], so that list needs an entry for every reached camp.
                if (fillAmount >= markerToUpdate.Marker.FillAmount)
                {
                    var reachedTime = mountain.CurrentState.Camps[i].CompletedTime;
                    markerToUpdate.SetDateReached(reachedTime);
                    // A camp flagged as next that has now been reached reports the arrival.
                    if (markerToUpdate.IsNextMarker)
                    {
                        markerToUpdate.ReportCampReached();
                    }
                }
                else
                {
                    // Assumes equal time between camps, with camp i+1 at (i+1) times
                    // GetTimePerCamp. For example, at 150 minutes per camp and 210 minutes
                    // climbed, camp 2 (i = 1) shows ceil(300 - 210) = 90.
                    var reachesIn = Mathf.CeilToInt(((i+1) * Mountain.GetTimePerCamp(mountain.Mountain.ClimbingTime) - totalMinFillProgress));
                    markerToUpdate.SetMinAway(reachesIn);
                    // The first unreached camp in list order becomes the next marker.
                    if (!hasSetNextMarker)
                    {
                        markerToUpdate.SetIsNextMarker(true);
                        hasSetNextMarker = true;
                    }
                }
            }
        }

        private void PlaceClimber()
        {
            _climber.transform.position = _progressBar.PathFillToPoint;
        }

        /// <summary>
        /// Destroy removes objects at the end of the frame, so the old markers briefly coexist with
        /// the newly spawned ones.
        /// </summary>
        private void ClearExistingMarkers()
        {
            foreach (var marker in _campMarkers)
            {
                Destroy(marker.gameObject);
            }

            _campMarkers = new List<MountainMarker>();

            if (_baseCamp != null)
                Destroy(_baseCamp.gameObject);
            if (_summit != null)
                Destroy(_summit.gameObject);
        }

        public void SetVisible(bool visible, float duration = 0)
        {
            var alphaTarget = visible ? 1 : 0;
            // SetUpdate(true) runs the fade on unscaled time, so it still plays while timeScale is
            // 0.
            _canvasGroup.DOFade(alphaTarget, duration).SetUpdate(true);
            _progressBar.DoFade(alphaTarget, duration);
        }

        /// <summary>
        /// Affects camp markers only; the base camp and summit keep their state.
        /// </summary>
        public void SetAllCampsInvisible()
        {
            foreach (var mountainMarker in _campMarkers)
            {
                mountainMarker.MakeVisible = false;
            }
        }
    }
}
