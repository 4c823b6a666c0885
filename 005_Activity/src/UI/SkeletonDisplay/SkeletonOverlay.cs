/*
 * Each frame, draws up to five poses from the input sensor as skeletons of circles and lines on a
 * canvas. It clears them instead when skeletons are hidden or the sensor is a BrowserSensor.
 * Colours depend on whether a pose is the sensor's active pose and on per-part confidence, which
 * is split at 0.1 and 0.3. Pose positions in the −1..1 range are rescaled to the canvas rect, and
 * face parts get no joint circles. An optional debug text lists pose counts and ids while debug
 * info mode is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using General.Utilities;
using GlobalBehaviours;
using JetBrains.Annotations;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.UI;
using Activity;

namespace UI.SkeletonDisplay
{
    /// <summary>
    /// Draws a skeleton overlay based on the relevant input sensor.
    /// </summary>
    public class SkeletonOverlay : ActivityUIComponent
    {
        /// <summary>
        /// A part below this confidence counts as VeryLow: its circle is hidden, and on the active
        /// pose its lines turn red.
        /// </summary>
        public const float MinPartConfidence = .1f;
        /// <summary>
        /// Confidence from 0.1 up to, but not including, 0.3 is Low; 0.3 and above is High.
        /// </summary>
        private const float LowPartConfidence = .3f;

        [SerializeField]

        // Used for optionally displaying debug information about the poses/sensor.
        [CanBeNull]
        private Text _debugText;

        private RectTransform _parentTransform;

        /// <summary>
        /// The declaration order matters, because the &lt;= VeryLow check and the minimum taken in
        /// GetLineConfidenceLevel both rely on VeryLow &lt; Low &lt; High.
        /// </summary>
        private enum ConfidenceLevel
        {
            VeryLow,
            Low,
            High
        }

        private readonly Color _circleHighConfidenceColor = new Color(0.135f, 0.96f, 0.108f, 1f);
        private readonly Color _circleLowConfidenceColor = new Color(0.762f, 0.51f, 0.123f, 1f);
        private readonly Color _lineHighConfidenceColor = new Color(0.246f, 0.96f, 0.183f, 0.911f);
        private readonly Color _lineLowConfidenceColor = new Color(0.767f, 0.505f, 0.221f, 0.5663569f);
        private readonly Color _veryLowConfidenceColor = new Color(1f, 0f, 0f, 1f);

        /// <summary>
        /// Used for every joint and line of a non-active pose whatever its confidence, and never
        /// scaled by AlphaMultiplier.
        /// </summary>
        private readonly Color _inactivePoseColor = new Color(34/255f, 255/255f, 255/255f, 95/255f);

        /// <summary>
        /// One drawing per skeleton slot. Slot i always draws poses[i], so its objects are reused
        /// from frame to frame.
        /// </summary>
        private readonly List<SkeletonDrawing> _skeletonDrawings = new List<SkeletonDrawing>();

        [SerializeField]
        private Canvas _skeletonCanvas;

        /// <summary>
        /// Scales the alpha of active-pose line colours only. As an auto-property it starts at 0,
        /// so those lines have zero alpha until a caller sets it.
        /// </summary>
        public float AlphaMultiplier { get; set; }

        [SerializeField]
        private Image _circlePrefab;

        [SerializeField]
        private Texture _lineTexture;

        private Vector2 ImageResolution
        {
            get { return (Vector2)Singleton<InputManager>.Instance.Sensor.CameraResolution; }
        }

        private int MaxNumSkeletons { get; set; }
        public bool DrawFace { get; set; }
        public bool ShowSkeletons { get; set; }

        private readonly List<BodyPart> _faceParts = new List<BodyPart>()
        {
            BodyPart.Nose,
            BodyPart.EyeLeft,
            BodyPart.EyeRight,
            BodyPart.EarLeft,
            BodyPart.EarRight
        };

        private readonly List<SkeletonLine> _lines = new List<SkeletonLine>();

        /// <summary>
        /// The drawings are built on enable, so the serialized canvas, circle prefab and line
        /// texture must be assigned before the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            MaxNumSkeletons = 5;
            for (var i = 0; i < MaxNumSkeletons; ++i)
            {
                var drawing = new SkeletonDrawing(_skeletonCanvas, _circlePrefab, _lineTexture);
                _skeletonDrawings.Add(drawing);
            }

            // Cached so that positions are scaled against the canvas rect's current size on every
            // draw.
            _parentTransform = _skeletonCanvas.GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (ShowSkeletons && Singleton<InputManager>.Instance.Sensor is not BrowserSensor)
            {
                UpdateSkeletons();
            }
            else
            {
                // Clear destroys the lines and hides the circles, so the skeletons vanish in the
                // same frame they are turned off.
                Clear();
            }

            // Runs whatever the skeleton visibility, so the debug info still updates while
            // skeletons are hidden.
            UpdateDebugText();
        }

        private void OnDisable()
        {
            Clear();
        }

        private void Clear()
        {
            foreach (var drawing in _skeletonDrawings)
            {
                drawing.Clear();
            }
        }

        private void UpdateSkeletons()
        {
            var poses = Singleton<InputManager>.Instance.Sensor.Poses;
            var activePose = Singleton<InputManager>.Instance.Sensor.ActivePose;

            // Slots beyond the pose count are cleared. For example, with 2 poses, slots 2 to 4 are
            // cleared so skeletons of people who left don't linger.
            for (var skeletonIndex = 0; skeletonIndex < MaxNumSkeletons; skeletonIndex++)
            {
                if (skeletonIndex < poses.Count)
                {
                    UpdateSkeleton(activePose, poses[skeletonIndex].Data, _skeletonDrawings[skeletonIndex]);
                }
                else
                {
                    _skeletonDrawings[skeletonIndex].Clear();
                }
            }
        }

        private void UpdateSkeleton(PoseData activePose, PoseData pose, SkeletonDrawing skeletonDrawing)
        {
            // The pose compared equal with == to the sensor's active pose gets confidence colours;
            // every other pose gets the inactive tint.
            bool isActivePose = activePose == pose;
            foreach (var line in _lines)
            {
                UpdateLineBetween(skeletonDrawing, pose, isActivePose, line.Part1, line.Part2);
            }

            // Every body part except the five face parts gets a joint circle.
            foreach (var bodyPart in BodyPartHelper.BodyPartList)
            {
                if (!_faceParts.Contains(bodyPart))
                {
                    UpdateCircleAt(skeletonDrawing, pose, isActivePose, bodyPart);
                }
            }
        }

        private void UpdateCircleAt(SkeletonDrawing skeletonDrawing, PoseData pose, bool isActivePose, BodyPart part)
        {
            Vector2 currentPosition = pose.GetPosition(part);

            var parentRect = _parentTransform.rect;
            var parentRectSize = new Vector2(parentRect.width, parentRect.height);

            // Maps −1..1 onto 0..rect size. For example, x = 0 on an 800-wide rect lands at 400.
            var skeletonPosition = GameMath.ScaleRange(currentPosition, -Vector2.one, Vector2.one, Vector2.zero, parentRectSize, true);

            ConfidenceLevel confidenceLevel = GetConfidenceLevel(pose, part);
            var color = GetCircleColor(isActivePose, confidenceLevel);
            // Joint size grows with canvas width but never drops below 14. For example, 1200 wide
            // gives 20, while 600 wide gives 14 because 600/60 is only 10.
            float radiusOfJoint = Mathf.Max(14, parentRectSize.x / 60);
            // The part name is the key, so each joint keeps its own images across frames, and
            // VeryLow parts are hidden rather than removed.
            skeletonDrawing.DrawCircle(skeletonPosition, radiusOfJoint, color, confidenceLevel <= ConfidenceLevel.VeryLow, part.ToString());
        }

        private void UpdateLineBetween(SkeletonDrawing skeletonDrawing, PoseData pose, bool isActivePose, BodyPart part1, BodyPart part2)
        {
            // A line is only as confident as its weaker end.
            ConfidenceLevel confidenceLevel = GetLineConfidenceLevel(pose, part1, part2);

            Vector2 posePos1 = pose.GetPosition(part1);
            Vector2 posePos2 = pose.GetPosition(part2);

            var parentRect = _parentTransform.rect;
            var parentRectSize = new Vector2(parentRect.width, parentRect.height);
            
            var skeletonPosition1 = GameMath.ScaleRange(posePos1, -Vector2.one, Vector2.one, Vector2.zero, parentRectSize, true);
            var skeletonPosition2 = GameMath.ScaleRange(posePos2, -Vector2.one, Vector2.one, Vector2.zero, parentRectSize, true);

            Color color = GetLineColor(isActivePose, confidenceLevel);
            // The name combines both parts, for example ShoulderLeftToShoulderRight, so each bone
            // reuses one line per skeleton.
            var uniqueLineName = $"{part1}To{part2}";

            skeletonDrawing.DrawLine(skeletonPosition1, skeletonPosition2, color, uniqueLineName);
        }

        private ConfidenceLevel GetLineConfidenceLevel(PoseData pose, BodyPart part1, BodyPart part2)
        {
            ConfidenceLevel level1 = GetConfidenceLevel(pose, part1);
            ConfidenceLevel level2 = GetConfidenceLevel(pose, part2);
            // The enum order makes the smaller value the weaker one, so High and Low yield Low.
            return level1 < level2 ? level1 : level2;
        }

        private ConfidenceLevel GetConfidenceLevel(PoseData pose, BodyPart part)
        {
            var confidence = pose.GetConfidence(part);
            // For example, 0.05 gives VeryLow, 0.2 gives Low and 0.3 gives High.
            if (confidence < MinPartConfidence)
            {
                return ConfidenceLevel.VeryLow;
            }
            
            if (confidence < LowPartConfidence)
            {
                return ConfidenceLevel.Low;
            }

            return ConfidenceLevel.High;
        }

        private Color GetCircleColor(bool isActivePose, ConfidenceLevel confidenceLevel)
        {
            if (!isActivePose)
            {
                return _inactivePoseColor;
            }

            switch (confidenceLevel)
            {
                case ConfidenceLevel.VeryLow:
                    return _veryLowConfidenceColor;
                case ConfidenceLevel.Low:
                    return _circleLowConfidenceColor;
                default:
                    return _circleHighConfidenceColor;
            }
        }

        private Color GetLineColor(bool isActivePose, ConfidenceLevel confidenceLevel)
        {
            if (!isActivePose)
            {
                return _inactivePoseColor;
            }

            var colorWithoutAlpha = confidenceLevel switch
            {
                ConfidenceLevel.VeryLow => _veryLowConfidenceColor,
                ConfidenceLevel.Low => _lineLowConfidenceColor,
                _ => _lineHighConfidenceColor,
            };

            // For example, a high-confidence line with AlphaMultiplier 0.5 ends with alpha of
            // about 0.456 (0.911 × 0.5).
            return new Color(colorWithoutAlpha.r, colorWithoutAlpha.g, colorWithoutAlpha.b, colorWithoutAlpha.a * AlphaMultiplier);
        }

        private void UpdateDebugText()
        {
            if (_debugText == null)
            {
                return;
            }

            // The text is shown only in debug info mode; otherwise the component is disabled every
            // frame.
            if (Singleton<GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode)
            {
                _debugText.enabled = true;

                var sb = new StringBuilder();
                var sensor = Singleton<InputManager>.Instance.Sensor;
                var poses = sensor.Poses;
                var posesCount = poses.Count;
                var rawPosesCount = sensor.RawPoses.Count;
                var activePose = sensor.ActivePose;
                // Whenever the list is non-empty, it must contain a pose whose Data equals the
                // active pose, because First has no fallback. With no poses the id stays empty.
                var activePoseIdString = poses.Count > 0 ? poses.First(p => p.Data == activePose).Id.ToString() : string.Empty;
                var trackingMode = sensor.ActivePoseTrackingMode;
                var tracked = string.Join(", ", sensor.GetStickyModeTrackedIds().Select(i => i.ToString()).ToArray());
                var ids = string.Join(", ", poses.Select(p => p.Id.ToString()).ToArray());

                // The first line reads, for example, "Poses: 2(/3)": the pose count first, then
                // the raw pose count.
                sb.AppendFormat("Poses: {0}(/{1}){2}", posesCount, rawPosesCount, Environment.NewLine);
                sb.AppendFormat("IDs: {0}{1}", ids, Environment.NewLine);
                sb.AppendFormat("ActiveID: {0}{1}", activePoseIdString, Environment.NewLine);
                sb.AppendFormat("Mode: {0}{1}", trackingMode, Environment.NewLine);
                sb.AppendFormat("Sticky IDs: {0}{1}", tracked, Environment.NewLine);
                _debugText.text = sb.ToString();
            }
            else
            {
                _debugText.enabled = false;
            }
        }

        /// <summary>
        /// One pair of parts joined by a drawn line, whose name is built from both parts.
        /// </summary>
        private class SkeletonLine
        {
            public BodyPart Part1;
            public BodyPart Part2;
        }
    }
}
