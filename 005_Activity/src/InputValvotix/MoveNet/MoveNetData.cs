/*
 * Holds one parsed pose message: the camera frame resolution and the poses, in private fields that
 * JsonUtility fills by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    /// <summary>
    /// This class contains already processed movenet data.
    /// </summary>
    [Serializable]
    public class MoveNetData
    {
        [SerializeField]
        private CameraFrameResolution cameraFrameResolution = new CameraFrameResolution();
        [SerializeField]
        private List<PoseData> poses = new List<PoseData>();

        /// <summary>
        /// RawPoses and Poses return the same list.
        /// </summary>
        public IList<PoseData> RawPoses => poses;

        public IList<PoseData> Poses => poses;

        public Vector2Int CameraFrameResolution => cameraFrameResolution.ToVector2Int();

        public float Timestamp { get; private set; }

        /// <summary>
        /// Call after parsing: it stamps the message and passes the resolution and timestamp to
        /// every pose.
        /// </summary>
        public void InitializeFully(float timestamp)
        {
            Timestamp = timestamp;
            foreach (PoseData pose in poses)
            {
                pose.InitializeFully(CameraFrameResolution, timestamp);
            }
        }
    }
}
