/*
 * Keeps values from the last 6 seconds (SlalomSquatInput.YHistoryNumSecondsHeld), ignores repeated
 * timestamps and stays sorted ascending. GetValue returns the value at the configured percentile,
 * or 0 when empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Debugging;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class ValueHistory
    {
        private List<ValueWithTimestamp> _history;
        private float _lastTimestamp;

        private readonly float _valuePercentile;

        public ValueHistory(float valuePercentile)
        {
            _valuePercentile = valuePercentile;
            Reset();
        }

        public void Reset()
        {
            // _lastTimestamp is not cleared, so after Reset a sample with the previous timestamp
            // is still skipped.
            _history = new List<ValueWithTimestamp>();
        }

        public void Add(float value, float timestamp)
        {
            if (Mathf.Approximately(timestamp, _lastTimestamp))
            {
                return;
            }

            _lastTimestamp = timestamp;

            ValueWithTimestamp squatHistory = new ValueWithTimestamp(value, timestamp);
            _history.Add(squatHistory);
            _history.RemoveAll(v => v.Timestamp < Time.unscaledTime - SlalomSquatInput.YHistoryNumSecondsHeld);
            _history.Sort((x, y) => x.Value < y.Value ? -1 : x.Value > y.Value ? 1 : 0);
        }

        public float GetValue()
        {
            if (_history.Count == 0)
            {
                return 0f;
            }
            
            DebugUtils.LogErrorIfFail(_history.Last().Value >= _history.First().Value, "Confirm history is sorted in ascending order");
            int numValuesInHistory = _history.Count;
            // Example: percentile 0.5 with 4 values gives index 1, the second smallest; a result
            // of -1 is clamped to 0.
            int baseValueIndex = Math.Clamp((int)(numValuesInHistory * _valuePercentile) - 1, 0, numValuesInHistory);
            return _history[baseValueIndex].Value;
        }
    }
}
