using UnityEngine;

namespace InputValvotix.Skeleton
{
    /// <summary>
    /// Kalman filter for a point that is expected to stay where it is: each axis is estimated on
    /// its own, with process noise Q and measurement noise R. A small Q against a larger R trusts
    /// the estimate more than each new sample, which smooths jitter at the cost of some lag.
    /// </summary>
    public class KalmanFilterVector3
    {
        private readonly float _q;
        private readonly float _r;

        /// <summary>
        /// Error covariance, starting at 1 so the first sample is taken almost as it is.
        /// </summary>
        private float _p = 1f;
        private Vector3 _x = Vector3.zero;

        public KalmanFilterVector3(float q, float r)
        {
            _q = q;
            _r = r;
        }

        /// <summary>
        /// Adds a measurement and returns the new estimate.
        /// </summary>
        public Vector3 Update(Vector3 measurement)
        {
            // Predict: the state is unchanged, its uncertainty grows by the process noise.
            _p += _q;

            // Correct: the gain weighs the measurement against the prediction.
            float k = _p / (_p + _r);
            _x += k * (measurement - _x);
            _p = (1f - k) * _p;

            return _x;
        }
    }
}
