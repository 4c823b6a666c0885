/*
 * Converts a MoveNet PoseResult into two cached position sets: normalized positions centred on
 * zero and pixel positions in the camera image. SetNewPoseResult stores the result and camera
 * size, then fills the normalized array first because the pixel positions are derived from it. The
 * getters only index these arrays, so before any result arrives positions are zero and confidence
 * is 0.
 */
using System.Resources;
using InputValvotix.MoveNet;
using General.Utilities;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    public class MoveNetPoseData : PoseData
    {
        protected readonly Vector2[] _normalizedPositions = new Vector2[BodyPartHelper.NumBodyParts];
        protected readonly Vector2[] _rawPositions = new Vector2[BodyPartHelper.NumBodyParts];
        private float inputImageWidth = 1280;
        private float inputImageHeight = 720;
        private PoseResult _poseResult;

        public MoveNetPoseData()
        {
        }
        
        public void SetNewPoseResult(PoseResult result, float camImageWidth, float camImageHeight)
        {
            _poseResult = result;
            inputImageWidth = camImageWidth;
            inputImageHeight = camImageHeight;

            CalculateNormalizedPositions();

            CalculateRawPositions();
        }

        private void CalculateNormalizedPositions()
        {
            // Example for one axis: a value of 0.25 is mirrored to 0.75 and then remapped from the
            // 0…1 range to the −1…1 range.
            for (var i = 0; i < _normalizedPositions.Length; i++)
            {
                var pos = _poseResult.Keypoints[i].PosXyc;

                //Mirror position
                pos.x = 1f - pos.x;
                pos.y = 1f - pos.y;

                //Scale ranges
                pos.x = GameMath.ScaleRange(pos.x, 0f, 1f, -1f, 1f);
                pos.y = GameMath.ScaleRange(pos.y, 0f, 1f, -1f, 1f);

                // For a 1280×720 camera this is about 1.78, so y spans roughly ±1.78 while x stays
                // within ±1.
                float aspectRatio = inputImageWidth / inputImageHeight;

                //Stretch Y due to aspect ratio
                pos.y *= aspectRatio;

                pos.z = 0f;

                _normalizedPositions[i] = pos;
            }
        }

        private void CalculateRawPositions()
        {
            var webcamResolution = new Vector2(inputImageWidth, inputImageHeight);
            for (int i = 0; i < _rawPositions.Length; i++)
            {
                // Maps the −1…1 range back onto 0…width and 0…height of the camera image.
                _rawPositions[i] = GameMath.ScaleRange(_normalizedPositions[i], -Vector2.one, Vector2.one, 
                    Vector2.zero, webcamResolution, false);
            }
        }

        public override Vector2 GetPosition(BodyPart bodyPart)
        {
            int id = (int)bodyPart;
            
            return _normalizedPositions[id];
        }

        public override Vector2 GetRawPosition(BodyPart bodyPart)
        {
            int id = (int)bodyPart;
            return _rawPositions[id];
        }

        public override float GetConfidence(BodyPart bodyPart)
        {
            // Only this getter guards against a missing result; positions come from the arrays,
            // which default to zero.
            if (_poseResult == null) return 0;
            int id = (int)bodyPart;
            return _poseResult.Keypoints[id].PosXyc.z;
        }
    }
}
