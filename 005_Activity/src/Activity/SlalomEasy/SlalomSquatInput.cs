/*
 * Measures how deep the player's squat is, from 0 to 1, using the midpoint of the two shoulders in
 * the input skeleton. Each Update first records the shoulder Y for a new skeleton timestamp into a
 * history. That history holds the last 6 seconds of samples and is kept sorted by value. The
 * current Y is then compared against a standing baseline taken near the 90th percentile of the
 * history. While a squat gate was hit within the last 8 seconds, the baseline stays frozen. The
 * drop is divided by shoulder width times a configurable ratio, then clamped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using General.Debugging;
using InputValvotix;
using InputValvotix.MoveNet;
using JetBrains.Annotations;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.SlalomEasy
{
    public class SlalomSquatInput : ISlalomSquatInput
    {
        public const float YHistoryNumSecondsHeld = 6f;
        /// <summary>
        /// Seconds after NotifySquatObstacleEncountered during which the baseline is frozen;
        /// CheckSquatGateTimeThreshold_Helper requires it to be at least the maximum gap between
        /// squats plus 2.
        /// </summary>
        private const float SquatGateEncounteredRecentlyTimeThreshold = 8f;
        public const float BaseShoulderValuePercentile = 0.9f;
        private const float BaseShoulderYOffset = -0.01f;

        /// <summary>
        /// Sorted ascending by Value rather than by time, so a percentile is a direct index; age
        /// pruning reads Timestamp.
        /// </summary>
        private List<ValueWithTimestamp> _yPosHistory = new ();
        private float _squatGateHitTime;
        private readonly InputManager _inputManager;
        private float _baseShoulderY;
        private float _currentShoulderY;
        float _lastTimestamp = 0f;
        private float _squatToShoulderWidthRatio = 0.75f;
        public float Value { get; private set; }

        public SlalomSquatInput()
        {
            _inputManager = Globals.Singleton<InputManager>.Instance;
        }

        public void Update()
        {
            UpdateYPosHistory();
            Value = GetSquatAmount();
        }

        public void DebugOnGUI()
        {
            DebugToScreen.OnGUIWatchLog($"Squat %: {Value:F2} | Input: {_currentShoulderY:F2} | Base: {_baseShoulderY:F2} | UpdateBase: {(ShouldUpdateBaseShoulderY() ? "Y" : "N")} | NumBasePos: {_yPosHistory.Count}");
        }

        public void ResetYPosHistory()
        {
            _yPosHistory = new List<ValueWithTimestamp>();
        }

        private void UpdateYPosHistory()
        {
            float timestamp = _inputManager.Skeleton.Timestamp;
            // A repeated skeleton frame is skipped so the same sample is not counted twice in the
            // percentile.
            if (Mathf.Approximately(timestamp, _lastTimestamp))
            {
                return;
            }

            _lastTimestamp = timestamp;
            Vector2 shoulderLeft = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 shoulderRight = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderRight);
            float shoulderY = (shoulderLeft.y + shoulderRight.y) / 2f;
            
            _yPosHistory.Add(new ValueWithTimestamp(shoulderY, timestamp));
            // Because the list is ordered by value, pruning must scan every entry instead of
            // trimming the front.
            _yPosHistory.RemoveAll(v => v.Timestamp < Time.unscaledTime - YHistoryNumSecondsHeld);
            _yPosHistory.Sort((x, y) => x.Value < y.Value ? -1 : x.Value > y.Value ? 1 : 0);
        }

        public void NotifySquatObstacleEncountered()
        {
            _squatGateHitTime = Time.unscaledTime;
        }

        private bool ShouldUpdateBaseShoulderY()
        {
            // With _squatGateHitTime at its default 0, this stays false until unscaled time passes
            // 8 seconds, so the baseline is first set only then.
            return _squatGateHitTime < Time.unscaledTime - SquatGateEncounteredRecentlyTimeThreshold;
        }

        public void CheckSquatGateTimeThreshold(float maxTimeBetweenSquats)
        {
            CheckSquatGateTimeThreshold_Helper(maxTimeBetweenSquats);
        }

        public static void CheckSquatGateTimeThreshold_Helper(float maxTimeBetweenSquats)
        {
            // Example: a maximum of 5 needs at least 7 and passes against 8; a maximum of 7 needs
            // 9 and logs the error.
            DebugUtils.LogErrorIfFail(SquatGateEncounteredRecentlyTimeThreshold >= (maxTimeBetweenSquats + 2f), $"Squat threshold too low for: {maxTimeBetweenSquats}");
        }

        public void SetSquatDepthRatio(float ratio)
        {
            _squatToShoulderWidthRatio = ratio;
        }

        private float GetSquatAmount()
        {
            // An empty history gives 0 and keeps GetBaseShoulderY from calling First and Last on
            // an empty list.
            if (_yPosHistory.Count == 0)
            {
                return 0f;
            }

            Vector2 shoulderLeft = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 shoulderRight = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderRight);
            _currentShoulderY = (shoulderLeft.y + shoulderRight.y) / 2f;
            
            if (ShouldUpdateBaseShoulderY())
            {
                _baseShoulderY = GetBaseShoulderY();
            }

            float squatY = _baseShoulderY - _currentShoulderY;
            // Example: shoulders 0.2 apart with ratio 0.75 give 0.15; baseline 0.6 and current
            // 0.48 give 0.12 / 0.15 = 0.8.
            float shoulderWidth = Vector3.Distance(shoulderLeft, shoulderRight) * _squatToShoulderWidthRatio;
            // Guards the division when both shoulder points coincide.
            if (Mathf.Approximately(shoulderWidth, 0f))
            {
                return 0f;
            }

            return Mathf.Clamp01(squatY / shoulderWidth);
        }

        private float GetBaseShoulderY()
        {
            DebugUtils.LogErrorIfFail(_yPosHistory.Last().Value >= _yPosHistory.First().Value, "Confirm history is sorted in ascending order");
            int numValuesInHistory = _yPosHistory.Count;
            // Example: 10 samples give (int)9 - 1 = 8, the ninth smallest; 1 sample gives -1,
            // clamped to 0.
            int baseValueIndex = Math.Clamp((int)(numValuesInHistory * BaseShoulderValuePercentile) - 1, 0, numValuesInHistory);
            return _yPosHistory[baseValueIndex].Value + BaseShoulderYOffset;
        }
    }
}
