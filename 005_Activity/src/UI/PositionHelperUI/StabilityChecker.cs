using System.Collections.Generic;
using System.Linq;

namespace UI.PositionHelperUI
{
    /// <summary>
    /// Judges stability from the spread of shoulder samples over the last DataLifetime seconds,
    /// measured relative to shoulder width.
    /// </summary>
    public class StabilityChecker
    {
        // We can accept 60 data points per second (well, 1 second of data)
        // as the data points come in a frequency of 15fps.
        // We avoid 15 as that might have edge cases where a datapoint
        // of the same timestamp expires but the other one comes in at the same time,
        // leading to an unstable situation, when there isn't much movement.

        private const float DataLifetime = 1f;

        private const float DeltaRelativeXThreshold = 0.3f;
        private const float DeltaRelativeYThreshold = 0.3f;
        private const float DeltaRelativeWidthThreshold = 0.2f;

        private readonly List<PlayerPositionData> _playerData = new List<PlayerPositionData>();
        private float _lastUpdatedTimestamp;
        private bool _isStableX;
        private bool _isStableY;
        private bool _isStableWidth;

        public void Update(UnityEngine.Vector2 shoulderPos, float shoulderWidth, float dataTimestamp)
        {
            // To avoid situations where the leaderboard can be manipulated by 
            // pausing the game, we only add data if there is new data.

            if (!UnityEngine.Mathf.Approximately(_lastUpdatedTimestamp, dataTimestamp))
            {
                // Each sample carries its own lifetime and expires by itself, so the window holds
                // about one second of data.
                PlayerPositionData newData = new PlayerPositionData(shoulderPos, shoulderWidth, dataTimestamp, DataLifetime);
                _playerData.Add(newData);
                // Expired samples are pruned only when a new sample arrives, so a stalled feed
                // keeps the last window and the last verdict.
                _playerData.RemoveAll(d => d.HasDataExpired);
                _lastUpdatedTimestamp = dataTimestamp;
            }

            // With no samples, stability is reported false and not left at its old value.
            if (_playerData.Count == 0)
            {
                _isStableX = false;
                _isStableY = false;
                _isStableWidth = false;
                return;
            }

            var maxX = _playerData.Max(d => d.ShoulderPosition.x);
            var minX = _playerData.Min(d => d.ShoulderPosition.x);
            var maxY = _playerData.Max(d => d.ShoulderPosition.y);
            var minY = _playerData.Min(d => d.ShoulderPosition.y);
            var maxWidth = _playerData.Max(d => d.ShoulderWidth);
            var minWidth = _playerData.Min(d => d.ShoulderWidth);

            // Spreads are divided by the mean shoulder width so that distance from the camera does
            // not change the result. For example, widths from 0.4 to 0.6 give a center of 0.5.
            var shoulderWidthCenter = (maxWidth + minWidth) / 2;
            // A zero or negative width center would divide by zero, so every relative delta falls
            // back to 0 and counts as stable.
            var canCalculateRelativeDeltas = shoulderWidthCenter > 0;

            var deltaXInMeters = maxX - minX;
            var deltaYInMeters = maxY - minY;
            var deltaWidthInMeters = maxWidth - minWidth;
            // Example: x ranging from 0.1 to 0.2 with a width center of 0.5 gives 0.2, which is
            // under the 0.3 threshold.
            var deltaXInRelative = shoulderWidthCenter > 0 ? deltaXInMeters / shoulderWidthCenter : 0;
            var deltaYInRelative = canCalculateRelativeDeltas ? deltaYInMeters / shoulderWidthCenter : 0;
            var deltaWidthInRelative = canCalculateRelativeDeltas ? deltaWidthInMeters / shoulderWidthCenter : 0;

            _isStableX = deltaXInRelative < DeltaRelativeXThreshold;
            _isStableY = deltaYInRelative < DeltaRelativeYThreshold;
            // Width uses a tighter limit, 0.2, than position, 0.3.
            _isStableWidth = deltaWidthInRelative < DeltaRelativeWidthThreshold;
        }

        public bool IsPlayerStable()
        {
            // If all data deltas are within the threshold, the player is considered stable
            return _isStableX && _isStableY && _isStableWidth;
        }
    }
}
