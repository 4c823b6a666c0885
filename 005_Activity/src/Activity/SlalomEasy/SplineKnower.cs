/*
 * Tracks the spline the player is currently on and the splines reachable from it. The
 * ConnectionHandler's OnConnectionHandled event drives CheckForSplineChange, which raises
 * BeforeSplineChanged with the old spline, stores the new spline and its connection distance, then
 * raises OnSplineChanged. A spline's connected splines come from the connection at its last
 * visible control point, keeping only control points that carry a SplineConnector. PossibleSplines
 * is built once on first read, from the start spline outward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using General.Debugging;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SplineKnower : ValvotixMonoBehaviour
    {
        [SerializeField] private ConnectionHandler _connectionHandler;
        [SerializeField] private SplineController _playerSplineController;
        [FindInScene] private StartPointManager _startPointManager;

        public Action<CurvySpline> BeforeSplineChanged;
        public CurvySpline CurrentSpline { get; private set; }
        /// <summary>
        /// Distance of the target segment on its spline, set only when the spline actually changes.
        /// </summary>
        public float ConnectionPointDistance { get; private set; }
        public Action OnSplineChanged;
        private List<CurvySpline> _possibleSplines;
        public List<CurvySpline> PossibleSplines
        {
            get
            {
                // Built on first read only; reading it also reads StartSpline, which can choose
                // and save a start path.
                if (_possibleSplines == null)
                {
                    MakeListOfPossibleSplines();
                }

                return _possibleSplines;
            }
        }
        
        #region Unity Functions

        protected override void Awake()
        {
            base.Awake();
            // Called from Awake, so CurrentSpline holds the controller's spline before any
            // connection event arrives.
            Reset();
        }

        protected override void Start()
        {
            base.Start();
            _connectionHandler.OnConnectionHandled += CheckForSplineChange;
        }

        #endregion

        public void Reset()
        {
            //Force set, because the initial path starts arbitrarily far from the start.
            CurrentSpline = _playerSplineController.Spline;
        }
        
        private void CheckForSplineChange(CurvySplineSegment targetSegment)
        {
            CurvySpline newSpline = targetSegment.Spline;
            // A connection that leads back into the same spline raises no events.
            if (newSpline == CurrentSpline)
            {
                return;
            }

            // Listeners of BeforeSplineChanged still see the old CurrentSpline; OnSplineChanged
            // listeners see the new spline and ConnectionPointDistance.
            BeforeSplineChanged?.Invoke(CurrentSpline);
            CurrentSpline = newSpline;
            ConnectionPointDistance = targetSegment.Distance;
            OnSplineChanged?.Invoke();
        }

        public List<CurvySpline> GetConnectedSplines(CurvySpline spline)
        {
            List<CurvySplineSegment> connectedSegments = GetConnectedSegments(spline);
            if (connectedSegments == null)
            {
                return new List<CurvySpline>();
            }
            
            return connectedSegments.Select(c => c.Spline).ToList();
        }

        public List<CurvySplineSegment> GetConnectedSegments(CurvySpline spline)
        {
            // No visible last control point, or no connection on it, yields an empty list instead
            // of null.
            ReadOnlyCollection<CurvySplineSegment> connectedSegments = spline.LastVisibleControlPoint?.Connection?.ControlPointsList;
            if (connectedSegments == null)
            {
                return new List<CurvySplineSegment>();
            }
            
            return connectedSegments.Where(c => c.GetComponent<SplineConnector>()).ToList();
        }

        public List<CurvySpline> GetSplineAndConnected()
        {
            List<CurvySpline> connectedSplines = GetConnectedSplines(CurrentSpline);
            // The current spline is appended after its connected splines.
            connectedSplines.Add(CurrentSpline);
            return connectedSplines;
        }

        private void MakeListOfPossibleSplines()
        {
            CurvySpline currentTrackSpline = _startPointManager.StartSpline;
            _possibleSplines = new List<CurvySpline>();
            _possibleSplines.Add(currentTrackSpline);
            // Breadth-first walk: the loop bound grows as splines are added, so each new spline is
            // expanded too, and the Contains filter stops cycles. Example: A connects to B and C,
            // B connects to C, giving [A, B, C].
            for (int i = 0; i < _possibleSplines.Count; i++)
            {
                foreach (CurvySpline connectedSpline in GetConnectedSplines(_possibleSplines[i]).Where(c => !_possibleSplines.Contains(c)))
                {
                    _possibleSplines.Add(connectedSpline);
                }
            }
        }
    }
}
