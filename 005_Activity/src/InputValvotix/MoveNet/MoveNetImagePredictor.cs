/*
 * Provides the shared MoveNet inference path on top of BaseImagePredictor: it picks a hardware
 * accelerator, configures aspect-fit resizing and reads the model's output tensor into output0.
 * Subclasses implement InvokeAsync and call GetResults, which turns output0 into a PoseResult with
 * per-joint position, confidence and a mean score. Three shift-fraction properties follow one
 * shift value from the input tensor (InInput), through the output copy (InOutput), to the results
 * being read (ShiftFraction). GetResults subtracts that shift from each joint's second output
 * value.
 */
using System;
using General;
using TensorFlowLite;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    public abstract class MoveNetImagePredictor : BaseImagePredictor<sbyte>
    {
        private const int AnchorLength = 1656;

        public int KeypointsCount { get; private set; }

        public enum Part
        {
            Nose = 0,
            EyeLeft,
            EyeRight,
            EarLeft,
            EarRight,
            ShoulderLeft,
            ShoulderRight,
            ElbowLeft,
            ElbowRight,
            WristLeft,
            WristRight,
            HipLeft,
            HipRight,
            KneeLeft,
            KneeRight,
            AnkleLeft,
            AnkleRight
        }

        /// <summary>
        /// Shape 1×1×17×3 gives one row per Part value, and GetResults reads each row as two
        /// coordinates followed by a confidence.
        /// </summary>
        protected readonly float[,,,] output0 = new float[1, 1, 17, 3];
        public float ShiftFraction { get; protected set; }
        public float ShiftFractionInInput { get; protected set; }
        public float ShiftFractionInOutput { get; protected set; }

        /// <summary>
        /// GetAccelerator is static because it runs as a base-constructor argument, before this
        /// instance exists.
        /// </summary>
        protected MoveNetImagePredictor(string modelPath) : base(modelPath, GetAccelerator())
        {
            var options = new SsdAnchorsCalculator.Options
            {
                inputSizeWidth = width,
                inputSizeHeight = height,
                minScale = 0.1484375f,
                maxScale = 0.75f,
                anchorOffsetX = 0.5f,
                anchorOffsetY = 0.5f,
                numLayers = 5,
                featureMapWidth = new int[0],
                featureMapHeight = new int[0],
                strides = new[] { 8, 16, 32, 32, 32 },
                aspectRatios = new[] { 1.0f },
                reduceBoxesInLowestLayer = false,
                interpolatedScaleAspectRatio = 1.0f,
                fixedAnchorSize = true
            };

            var anchors = SsdAnchorsCalculator.Generate(options);
            // Only checks that these anchor options, combined with the input width and height,
            // yield AnchorLength anchors.
            Debug.AssertFormat(anchors.Length == AnchorLength,
                $"Anchors count must be {AnchorLength}, but was {anchors.Length}");

            var outputShape = interpreter.GetOutputTensorInfo(0).shape;
            // Integer division drops any remainder: a third dimension of 17 gives (17 − 4) / 2 =
            // 6.
            KeypointsCount = (outputShape[2] - 4) / 2;

            resizeOptions.aspectMode = AspectMode.Fit;
        }

        public override void Invoke(Texture inputTexture)
        {
            ToTensor(inputTexture, input0);
            interpreter.SetInputTensorData(0, input0);
            interpreter.Invoke();
            interpreter.GetOutputTensorData(0, output0);
        }

        public abstract PoseResult InvokeAsync(Texture inputTexture, TrackingFractionSettings trackingImprovements,
            out bool hasNewData);

        protected PoseResult GetResults()
        {
            // Latches the shift that produced the output now being read, so later reads of
            // ShiftFraction match these joints.
            ShiftFraction = ShiftFractionInOutput;

            var joints = new ResultJoint[BodyPartHelper.NumBodyParts];
            var score = 0f;
            for (var i = 0; i < joints.Length; i++)
            {
                var xFraction = output0[0, 0, i, 0];
                // Removes the shift that was applied when the input tensor was built; the first
                // output value is kept as is.
                var yFraction = output0[0, 0, i, 1] - ShiftFraction;
                var confidence = output0[0, 0, i, 2];

                // The Vector3 stores the shifted second value in x, the first value in y and the
                // confidence in z.
                joints[i] = new ResultJoint
                {
                    Part = (Part)i,
                    PosXyc = new Vector3(yFraction, xFraction, confidence)
                };

                score += confidence;
            }

            // Mean confidence: if every joint reports 0.3, Score is 0.3 regardless of the joint
            // count.
            score /= joints.Length;

            return new PoseResult
            {
                Keypoints = joints,
                Score = score,
            };
        }

        /// <summary>
        /// Android uses NNAPI, Apple hardware whose processor name lacks "Intel" uses GPU, and
        /// every other case gets Accelerator.NONE.
        /// </summary>
        private static Accelerator GetAccelerator()
        {
            if (ApplicationValvotix.IsAndroid)
            {
                return Accelerator.NNAPI;
            }
            
            if (ApplicationValvotix.IsApple && !SystemInfo.processorType.Contains("Intel", StringComparison.OrdinalIgnoreCase))
            {
                return Accelerator.GPU;
            }

            return Accelerator.NONE;
        }
    }

    public class ResultJoint
    {
        public Vector3 PosXyc;
        public MoveNetImagePredictor.Part Part;
    }


    public class PoseResult
    {
        public float Score;
        public ResultJoint[] Keypoints;
    }
}
