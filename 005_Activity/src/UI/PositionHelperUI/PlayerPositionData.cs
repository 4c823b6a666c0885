using UnityEngine;

namespace UI.PositionHelperUI
{
    /// <summary>
    /// Contains data about player position in a 2D point.
    /// </summary>
    public class PlayerPositionData
    {
        public Vector2 ShoulderPosition { get; }
        public float ShoulderWidth { get; }
        public float TimeStamp { get; }

        public PlayerPositionData(Vector2 shoulderPosition, float shoulderWidth, float dataTimestamp, float dataLifetime)
        {
            ShoulderPosition = shoulderPosition;
            ShoulderWidth = shoulderWidth;
            TimeStamp = dataTimestamp;
            DataLifetime = dataLifetime;
        }

        public float DataLifetime { get; }
        /// <summary>
        /// Equal age and lifetime still count as fresh; expiry starts strictly after the lifetime.
        /// </summary>
        public bool HasDataExpired => DataAge > DataLifetime;

        /// <summary>
        /// The age of the data based on its timestamp.
        /// </summary>
        public double DataAge => Time.unscaledTime - TimeStamp;
    }
}
