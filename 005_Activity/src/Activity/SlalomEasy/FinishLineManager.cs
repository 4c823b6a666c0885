/*
 * Spawns finish lines once the activity timer runs low. When 15 seconds or fewer remain, it
 * predicts how far the player will travel at target speed and places a line that far ahead. If the
 * current spline ends first, it branches onto every connected spline. A failsafe ends the round
 * once play continues 15 seconds past zero on the timer. ResetForNewRoute removes spawned lines
 * and re-enables the default finish line root, which each spawn hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class FinishLineManager : ValvotixMonoBehaviour
    {
        /// <summary>
        /// While this list holds any line, no new prediction is made, so placement happens once per
        /// route until ResetForNewRoute.
        /// </summary>
        private List<FinishLine> _finishLines = new List<FinishLine>();
        [FindInScene]
        private SplineKnower _splineKnower;
        [FindInScene]
        private SplineFollower _follower;
        [FindInScene]
        private SlalomEasyGameControl _gameControl;
        [SerializeField]
        private FinishLine _finishLinePrefab;
        [SerializeField]
        private DisableGameObject _defaultFinishLineRoot;
        private const float TimeCutoff = 15f;
        private float _failsafeTimer;
        private const float FailsafeTriggerTime = 15f;
        public void ResetForNewRoute()
        {
            _defaultFinishLineRoot.SetEnabled(true);
            foreach (var line in _finishLines)
            {
                line.RemoveFinishLine();
            }
            _finishLines = new List<FinishLine>();
        }
        private void Update()
        {
            CheckForFinishLine();
            CheckFinishLineFailsafe();
        }
        private void CheckForFinishLine()
        {
            if (!_gameControl.IsInGame)
            {
                return;
            }
            if (_finishLines.Count > 0)
            {
                return;
            }
            var remainingTime = (float)_gameControl.ActivityTimer.RemainingTime.TotalSeconds;
            if (remainingTime > TimeCutoff)
            {
                return;
            }
            //Spawn a finish line along the projection of the player's position
            var predictedTraveledDist = _follower.TargetSpeed * remainingTime;
            var splineDist = _follower.PlayerPositionOnSpline;
            var currentlyTraveledSpline = _splineKnower.CurrentSpline;
            if (splineDist + predictedTraveledDist < currentlyTraveledSpline.Length)
            {
                PlaceFinishLineOnSpline(currentlyTraveledSpline, splineDist + predictedTraveledDist);
                return;
            }
            predictedTraveledDist -= currentlyTraveledSpline.Length - splineDist;
            PlaceFinishLinesOnUpcomingSplines(currentlyTraveledSpline, predictedTraveledDist);
        }
        /// <summary>
        /// Recurses depth-first through connected splines and places a line on each branch where
        /// the remaining distance runs out; a branch with no connections gets no line. With 50
        /// remaining and branches of length 30 and 80, a line goes at 50 on the 80-long spline. The
        /// search then continues with 20 into the 30-long spline's connections.
        /// </summary>
        private void PlaceFinishLinesOnUpcomingSplines(CurvySpline currentSpline, float remainingDistance)
        {
            var upcomingSplines = _splineKnower.GetConnectedSplines(currentSpline);
            if (upcomingSplines.Count == 0)
            {
                return;
            }
            foreach (var nextSpline in upcomingSplines)
            {
                // Strictly greater, so a remainder exactly equal to the spline's length carries on
                // to the next spline at distance 0.
                if (nextSpline.Length > remainingDistance)
                {
                    PlaceFinishLineOnSpline(nextSpline, remainingDistance);
                    continue;
                }
                var newRemainder = remainingDistance - nextSpline.Length;
                PlaceFinishLinesOnUpcomingSplines(nextSpline, newRemainder);
            }
        }
        /// <summary>
        /// Accumulates only in-game time with the timer at or below zero; any positive remaining
        /// time resets it. After 15 s of that, it ends the round and logs a warning.
        /// </summary>
        private void CheckFinishLineFailsafe()
        {
            if (!_gameControl.IsInGame)
            {
                return;
            }
            if (_gameControl.ActivityTimer.RemainingTime > TimeSpan.Zero)
            {
                _failsafeTimer = 0f;
                return;
            }
            _failsafeTimer += Time.deltaTime;
            if (_failsafeTimer < FailsafeTriggerTime)
            {
                return;
            }
            FindAnyObjectByType<RoundController>().EndRound(false);
            Debug.LogWarning("Slalom ended by failsafe timer");
        }
        private void PlaceFinishLineOnSpline(CurvySpline targetSpline, float targetDist)
        {
            // Allows one finish line per spline, so if two branches reach the same spline, only
            // the first computed distance is used.
            if (_finishLines.Any(f => f.Spline == targetSpline))
            {
                return;
            }
            var line = Instantiate(_finishLinePrefab, transform);
            line.SetFinishLineParameters(targetSpline, targetDist);
            line.DisableNearbyItems();
            _finishLines.Add(line);
            _defaultFinishLineRoot.SetEnabled(false);
        }
    }
}
