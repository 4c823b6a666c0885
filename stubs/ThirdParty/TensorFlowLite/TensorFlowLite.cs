// Stand-in for TensorFlow Lite for Unity (TensorFlowLite: Interpreter, BaseImagePredictor<T>, Accelerator,
// TextureResizer, SsdAnchorsCalculator, TrackingFractionSettings): it predicts nothing. The interpreter
// runs no model: it knows no tensor sizes (every shape is zeros), Invoke computes nothing, and outputs
// stay as the caller left them. The texture and anchor maths are real.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TensorFlowLite
{
    public enum Accelerator
    {
        NONE,
        NNAPI,
        GPU
    }

    public enum AspectMode
    {
        None,
        Fit,
        Fill
    }

    public class InterpreterOptions
    {
        public Accelerator accelerator;
    }

    public struct TensorInfo
    {
        public int[] shape;
    }

    public class Interpreter : IDisposable
    {
        public Interpreter(byte[] modelData, InterpreterOptions options = null)
        {
        }

        /// <summary>No model runs here, so no tensor has a known size: the shape is four zeros.</summary>
        public TensorInfo GetInputTensorInfo(int index) => new TensorInfo { shape = new int[4] };

        public TensorInfo GetOutputTensorInfo(int index) => new TensorInfo { shape = new int[4] };

        public void SetInputTensorData(int inputTensorIndex, Array inputTensorData)
        {
        }

        /// <summary>Runs nothing: there is no inference here.</summary>
        public void Invoke()
        {
        }

        /// <summary>Leaves the output as it is: nothing was predicted.</summary>
        public void GetOutputTensorData(int outputTensorIndex, Array outputTensorData)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Where the tensor is cropped and shifted: crop limits and a sideways shift, as fractions of the frame.</summary>
    public struct TrackingFractionSettings
    {
        public bool LeftEnabled;
        public bool RightEnabled;
        public float LeftLimitFraction;
        public float RightLimitFraction;
        public float ShiftAmountFraction;
    }

    public abstract class BaseImagePredictor<T> : IDisposable where T : struct
    {
        protected readonly Interpreter interpreter;
        protected readonly int width;
        protected readonly int height;
        protected readonly int channels;
        protected readonly T[,,] input0;
        protected TextureResizer.ResizeOptions resizeOptions;

        /// <param name="modelPath">The model file, under the streaming assets folder unless rooted.</param>
        protected BaseImagePredictor(string modelPath, Accelerator accelerator)
        {
            var path = Path.IsPathRooted(modelPath) ? modelPath : Path.Combine(Application.streamingAssetsPath, modelPath);
            var model = File.Exists(path) ? File.ReadAllBytes(path) : Array.Empty<byte>();
            interpreter = new Interpreter(model, new InterpreterOptions { accelerator = accelerator });
            var shape = interpreter.GetInputTensorInfo(0).shape;
            height = shape[1];
            width = shape[2];
            channels = shape[3];
            input0 = new T[height, width, channels];
            resizeOptions = new TextureResizer.ResizeOptions { aspectMode = AspectMode.Fill };
        }

        /// <summary>The texture last handed to the model.</summary>
        public Texture InputTex { get; private set; }

        public abstract void Invoke(Texture inputTexture);

        /// <summary>Copies the texture into the tensor: the engine stand-in's textures hold no pixels, so it is cleared.</summary>
        protected void ToTensor(Texture inputTex, T[,,] inputs)
        {
            InputTex = inputTex;
            Array.Clear(inputs, 0, inputs.Length);
        }

        /// <summary>As ToTensor, shifted sideways by the settings' shift; returns the shift used.</summary>
        protected float ToTensor(Texture inputTex, T[,,] inputs, TrackingFractionSettings settings)
        {
            ToTensor(inputTex, inputs);
            return settings.ShiftAmountFraction;
        }

        public virtual void Dispose()
        {
            interpreter?.Dispose();
        }
    }

    public class TextureResizer : IDisposable
    {
        public struct ResizeOptions
        {
            public AspectMode aspectMode;
        }

        private RenderTexture _output;

        /// <summary>A texture of the asked size; the engine stand-in draws no pixels into it.</summary>
        public RenderTexture Resize(Texture texture, int width, int height, bool linear, Matrix4x4 transform, Vector4 textureST)
        {
            if (_output == null || _output.width != width || _output.height != height)
            {
                _output = new RenderTexture(width, height, 0);
            }
            return _output;
        }

        /// <summary>The rotation (degrees about the view axis) and mirroring of the vertices.</summary>
        public static Matrix4x4 GetVertTransform(float rotation, bool mirrorHorizontal, bool mirrorVertical)
        {
            var scale = new Vector3(mirrorHorizontal ? -1f : 1f, mirrorVertical ? -1f : 1f, 1f);
            return Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, rotation), scale);
        }

        /// <summary>Texture scale (xy) and offset (zw) that fit or fill one aspect ratio into another.</summary>
        public static Vector4 GetTextureST(float srcAspect, float dstAspect, AspectMode mode)
        {
            if (mode == AspectMode.None || srcAspect <= 0f || dstAspect <= 0f) return new Vector4(1f, 1f, 0f, 0f);
            var wider = srcAspect > dstAspect;
            if (mode == AspectMode.Fill)
            {
                if (wider) { var s = dstAspect / srcAspect; return new Vector4(s, 1f, (1f - s) / 2f, 0f); }
                var t = srcAspect / dstAspect;
                return new Vector4(1f, t, 0f, (1f - t) / 2f);
            }
            if (wider) { var s = srcAspect / dstAspect; return new Vector4(1f, s, 0f, (1f - s) / 2f); }
            var u = dstAspect / srcAspect;
            return new Vector4(u, 1f, (1f - u) / 2f, 0f);
        }

        public void Dispose()
        {
            _output = null;
        }
    }

    public struct SsdAnchor
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    /// <summary>The anchor boxes of a single-shot detector: per feature-map cell, one box per aspect ratio (and the interpolated one).</summary>
    public static class SsdAnchorsCalculator
    {
        public class Options
        {
            public int inputSizeWidth;
            public int inputSizeHeight;
            public float minScale;
            public float maxScale;
            public float anchorOffsetX;
            public float anchorOffsetY;
            public int numLayers;
            public int[] featureMapWidth;
            public int[] featureMapHeight;
            public int[] strides;
            public float[] aspectRatios;
            public bool reduceBoxesInLowestLayer;
            public float interpolatedScaleAspectRatio;
            public bool fixedAnchorSize;
        }

        private static float Scale(Options o, int layer) => o.numLayers == 1
            ? (o.minScale + o.maxScale) * 0.5f
            : o.minScale + (o.maxScale - o.minScale) * layer / (o.numLayers - 1f);

        public static SsdAnchor[] Generate(Options o)
        {
            var anchors = new List<SsdAnchor>();
            var layer = 0;
            while (layer < o.numLayers)
            {
                var ratios = new List<float>();
                var scales = new List<float>();
                var last = layer;
                while (last < o.strides.Length && o.strides[last] == o.strides[layer])
                {
                    var scale = Scale(o, last);
                    if (last == 0 && o.reduceBoxesInLowestLayer)
                    {
                        ratios.AddRange(new[] { 1f, 2f, 0.5f });
                        scales.AddRange(new[] { 0.1f, scale, scale });
                    }
                    else
                    {
                        foreach (var ratio in o.aspectRatios)
                        {
                            ratios.Add(ratio);
                            scales.Add(scale);
                        }
                        if (o.interpolatedScaleAspectRatio > 0f)
                        {
                            var next = last == o.strides.Length - 1 ? 1f : Scale(o, last + 1);
                            scales.Add((float)Math.Sqrt(scale * next));
                            ratios.Add(o.interpolatedScaleAspectRatio);
                        }
                    }
                    last++;
                }
                var stride = o.strides[layer];
                var mapHeight = o.featureMapHeight.Length > 0 ? o.featureMapHeight[layer] : (int)Math.Ceiling((float)o.inputSizeHeight / stride);
                var mapWidth = o.featureMapWidth.Length > 0 ? o.featureMapWidth[layer] : (int)Math.Ceiling((float)o.inputSizeWidth / stride);
                for (var y = 0; y < mapHeight; y++)
                for (var x = 0; x < mapWidth; x++)
                for (var i = 0; i < ratios.Count; i++)
                {
                    var root = (float)Math.Sqrt(ratios[i]);
                    anchors.Add(new SsdAnchor
                    {
                        x = (x + o.anchorOffsetX) / mapWidth,
                        y = (y + o.anchorOffsetY) / mapHeight,
                        width = o.fixedAnchorSize ? 1f : scales[i] * root,
                        height = o.fixedAnchorSize ? 1f : scales[i] / root
                    });
                }
                layer = last;
            }
            return anchors.ToArray();
        }
    }
}
