using System;
using System.Collections.Generic;

namespace General.Utilities
{
    /// <summary>
    /// Mean and standard deviation of the last observations, at most the window size of them.
    /// Both are 0 before the first observation.
    /// </summary>
    public class MovingAverage
    {
        private readonly int _windowSize;
        private readonly Queue<float> _observations = new Queue<float>();
        private double _sum;
        private double _sumOfSquares;

        public MovingAverage(int windowSize)
        {
            _windowSize = windowSize;
        }

        public float Average => _observations.Count == 0 ? 0f : (float)(_sum / _observations.Count);

        /// <summary>
        /// Population standard deviation of the observations in the window.
        /// </summary>
        public float StandardDeviation
        {
            get
            {
                if (_observations.Count == 0)
                {
                    return 0f;
                }

                double mean = _sum / _observations.Count;
                double variance = _sumOfSquares / _observations.Count - mean * mean;
                return (float)Math.Sqrt(Math.Max(0d, variance));
            }
        }

        public void AddObservation(float value)
        {
            _observations.Enqueue(value);
            _sum += value;
            _sumOfSquares += (double)value * value;

            // The oldest observation leaves once the window is full.
            if (_observations.Count > _windowSize)
            {
                float oldest = _observations.Dequeue();
                _sum -= oldest;
                _sumOfSquares -= (double)oldest * oldest;
            }
        }
    }
}
