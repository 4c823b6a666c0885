/*
 * Base pose container that holds serialized keypoints in image pixel coordinates, an overall
 * score, and derived positions normalized to −1…1. InitializeFully must run before GetPosition
 * returns anything but zero vectors. It converts each keypoint into the slot given by its BodyPart
 * and records the resolution and timestamp. Subclasses override the getters and the normalization.
 */
using System;
using System.Collections.Generic;
using General.Utilities;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    [Serializable]
    public class PoseData
    {
        protected Vector2[] _normalizedPartPositions = new Vector2[BodyPartHelper.NumBodyParts];
        protected Vector2 _imageResolution = Vector3.one;
        
        [SerializeField]
        protected List<KeyPoint> keypoints = new List<KeyPoint>();
        
        [SerializeField]
        protected float score;
        
        public float ConfidenceScore => score;
        public float Timestamp { get; private set; }

        public virtual void InitializeFully(Vector2 imageResolution, float timestamp)
        {
            Timestamp = timestamp;
            foreach (KeyPoint keyPoint in keypoints)
            {
                // Keypoints are placed by body part, so a repeated part overwrites the earlier
                // one.
                int index = (int)keyPoint.BodyPart;
                _normalizedPartPositions[index] = GetNormalizedPosition(keyPoint.Position, imageResolution);
            }

            _imageResolution = imageResolution;
        }

        public virtual Vector2 GetRawPosition(BodyPart bodyPart)
        {
            int index = (int)bodyPart;
            // keypoints is indexed by body part number, so it must be ordered by part; a short
            // list gives zero for parts past its end.
            if (index >= keypoints.Count)
            {
                return Vector2.zero;
            }

            return keypoints[index].Position;
        }

        public virtual Vector2 GetPosition(BodyPart bodyPart)
        {
            int index = (int)bodyPart;
            if (index >= _normalizedPartPositions.Length)
            {
                return Vector2.zero;
            }

            return _normalizedPartPositions[index];
        }

        public Vector2 GetHeadPosition()
        {
            return (GetPosition(BodyPart.EyeLeft) + GetPosition(BodyPart.EyeRight)) / 2;
        }

        public Vector2 GetShoulderCenterPosition()
        {
            return (GetPosition(BodyPart.ShoulderLeft) + GetPosition(BodyPart.ShoulderRight)) / 2;
        }

        public virtual float GetConfidence(BodyPart bodyPart)
        {
            int index = (int)bodyPart;
            if (index >= keypoints.Count)
            {
                return 0;
            }

            return keypoints[index].ConfidenceScore;
        }

        protected virtual Vector2 GetNormalizedPosition(Vector2 rawKeyPointPosition, Vector2 imageResolution)
        {
            // Given these ranges, x runs from −1 at the left edge to 1 at the right, and y is
            // flipped so the top row becomes 1 and the bottom −1; the image centre maps to (0, 0).
            return GameMath.ScaleRange(rawKeyPointPosition,
                Vector2.zero,
                imageResolution,
                new Vector2(-1f, 1f),
                new Vector2(1f, -1f),
                false);
        }
    }
}
