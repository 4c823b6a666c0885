/*
 * Serializable shapes of the pose JSON: frame resolution, named and scored key points, and bare
 * key point coordinates, each filled by JsonUtility through its private field names.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace InputValvotix.MoveNet
{
    [Serializable]
    public class CameraFrameResolution
    {
        [SerializeField]
        private int height;
        [SerializeField]
        private int width;

        public Vector2Int ToVector2Int()
        {
            // Width becomes x and height becomes y.
            return new Vector2Int(width, height);
        }
    }

    [Serializable]
    public class KeyPoint
    {
        [SerializeField] private string name = "";
        [SerializeField] private float x;
        [SerializeField] private float y;
        [SerializeField] private float score;

        public Vector2 Position => new Vector2(x, y);

        /// <summary>
        /// Looks up name in BodyPartHelper.EnumMapper; a name not listed there throws
        /// KeyNotFoundException.
        /// </summary>
        public BodyPart BodyPart => BodyPartHelper.EnumMapper[name];

        public float ConfidenceScore => score;
    }

    [Serializable]
    public class KeyPointPosition
    {
        [SerializeField]
        private float x;
        [SerializeField]
        private float y;
        
        public float X => x;

        public float Y => y;
        
    }
}
