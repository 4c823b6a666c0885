/*
 * Holds one body part's last fed position, raw position and confidence. Feeders write them through
 * the Update methods, and readers use properties that call overridable getters, so a subclass can
 * compute values instead of returning the stored ones.
 */
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class SkeletonJoint
    {
        public BodyPart Part;

        public Vector3 Position
        {
            get { return GetPosition(); }
        }
        
        private float confidence;
        public float Confidence
        {
            get { return GetConfidence(); }
        }

        public Vector2 RawPosition
        {
            get { return GetRawPosition(); }
        }

        /// <summary>
        /// Defaults to Tracked, and nothing here changes it.
        /// </summary>
        public TrackingState TrackingState = TrackingState.Tracked;

        /// <summary>
        /// Position is stored as a Vector3 although feeders pass Vector2 values, which convert with
        /// z set to 0.
        /// </summary>
        private Vector3 position = Vector3.zero;
        private Vector2 rawPosition = Vector2.zero;

        /// <summary>
        /// Leaves Part at its default value until AssignPart is called.
        /// </summary>
        public SkeletonJoint()
        {
            
        }

        public SkeletonJoint(BodyPart Part)
        {
            AssignPart(Part);
        }

        public virtual void AssignPart(BodyPart Part)
        {
            this.Part = Part;
        }

        protected virtual Vector3 GetPosition()
        {
            return position;
        }

        Vector2 GetRawPosition()
        {
            return rawPosition;
        }

        protected virtual float GetConfidence()
        {
            return confidence;
        }

        public virtual void UpdatePosition(Vector3 newPosition)
        {
            position = newPosition;
        }
        
        public virtual void UpdateConfidence(float newConfidence)
        {
            confidence = newConfidence;
        }

        public virtual void UpdateRawPosition(Vector2 newRawPosition)
        {
            rawPosition = newRawPosition;
        }
    }
}
