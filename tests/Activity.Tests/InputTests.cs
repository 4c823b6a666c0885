using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using AIAgent;
using General;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using InputValvotix.UserInput;
using InputValvotix.UserInput.WalkInPlace;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// Pose input: the skeleton's filters and the gestures read from it.
    /// </summary>
    [Collection("Engine")]
    public class InputTests : IDisposable
    {
        private PoseCamera _camera;

        public InputTests()
        {
            PoseCamera.ResetWorld();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static InputManager Input => Singleton<InputManager>.Instance;

        private MoveNetSensor _sensor => _camera.Sensor;

        private void StartCamera() => _camera = new PoseCamera();

        private void Frame(Dictionary<BodyPart, Vector2> body, float confidence = 0.9f) => _camera.Frame(body, confidence);

        private static Dictionary<BodyPart, Vector2> Body() => PoseCamera.Body();

        [Fact]
        public void A_movenet_webcam_frame_becomes_the_tracked_skeleton()
        {
            StartCamera();
            var body = Body();
            body[BodyPart.WristRight] = new Vector2(0.5f, 0.2f);

            Frame(body);

            Assert.True(_sensor.IsConnected);
            Assert.True(Input.Skeleton.HasActivePose);
            Vector2 wrist = Input.Skeleton.GetPosition(BodyPart.WristRight);
            Assert.Equal(0.5f, wrist.x, 3);
            Assert.Equal(0.2f, wrist.y, 3);
            Assert.Equal(0.9f, Input.Skeleton.GetConfidence(BodyPart.WristRight), 3);
            Assert.Equal(0f, Input.Skeleton.GetShoulderCenterPosition().x, 3);
            // Pixel positions are on the 640 x 480 webcam image.
            Assert.Equal(480f, _sensor.ActivePose.GetRawPosition(BodyPart.WristRight).x, 1);

            // A pose the model is unsure of is no player at all.
            Frame(body, confidence: 0.1f);
            Assert.False(Input.Skeleton.HasActivePose);
            Assert.Equal(0f, Input.Skeleton.GetConfidence(BodyPart.WristRight));
            Assert.Equal(Vector2.zero, Input.Skeleton.GetPosition(BodyPart.Nose));
        }

        [Fact]
        public void A_noisy_wrist_is_smoothed_by_the_filtered_skeleton()
        {
            StartCamera();
            var body = Body();
            var raw = new List<float>();
            var filtered = new List<float>();

            for (int i = 0; i < 40; i++)
            {
                body[BodyPart.WristRight] = new Vector2(0.3f + (i % 2 == 0 ? 0.06f : -0.06f), -0.3f);
                Frame(body);
                // The filter moves on each time the game reads the joint, once a frame here.
                float rawX = Input.Skeleton.GetPosition(BodyPart.WristRight).x;
                float filteredX = Input.SkeletonFiltered.GetPosition(BodyPart.WristRight).x;
                if (i >= 20)
                {
                    raw.Add(rawX);
                    filtered.Add(filteredX);
                }
            }

            Assert.Equal(0.12f, raw.Max() - raw.Min(), 3);
            Assert.True(filtered.Max() - filtered.Min() < 0.04f);
            Assert.Equal(0.3f, filtered.Average(), 2);
        }

        [Fact]
        public void Raising_a_hand_is_recognised_once_per_raise_from_the_filtered_skeleton()
        {
            StartCamera();
            var gesture = new SkeletonHandRaiseInput();
            var raised = new List<Side>();
            gesture.HandRaised += raised.Add;
            var down = Body();
            var up = Body();
            up[BodyPart.ElbowLeft] = new Vector2(-0.3f, 0.35f);
            up[BodyPart.WristLeft] = new Vector2(-0.3f, 0.7f);

            void Hold(Dictionary<BodyPart, Vector2> body, int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    Frame(body);
                    gesture.Interpret(Input.SkeletonFiltered);
                }
            }

            Hold(down, 10);
            Assert.Empty(raised);
            Hold(up, 10);
            Assert.Equal(new[] { Side.Left }, raised);
            Assert.True(gesture.LeftHandRaised);
            Assert.False(gesture.RightHandRaised);

            Hold(down, 10);
            Assert.False(gesture.LeftHandRaised);
            Hold(up, 10);
            Assert.Equal(new[] { Side.Left, Side.Left }, raised);

            // Losing the player starts the gesture afresh: a hand already up when the player is
            // found again is not a new raise.
            Frame(up, confidence: 0.1f);
            gesture.Interpret(Input.SkeletonFiltered);
            Hold(up, 5);
            Assert.Equal(2, raised.Count);
            Assert.False(gesture.LeftHandRaised);
        }

        [Fact]
        public void The_weight_shift_comes_back_after_a_frame_with_both_hips_at_one_point()
        {
            StartCamera();
            var shift = new GameObject("Weight shift").AddComponent<WeightShiftInput>();
            var sideOn = Body();
            sideOn[BodyPart.HipLeft] = sideOn[BodyPart.HipRight] = new Vector2(0f, -0.2f);

            Frame(Body());
            Frame(sideOn);
            for (int i = 0; i < 10; i++)
            {
                Frame(Body());
            }

            Assert.InRange(shift.Value, -0.1f, 0.1f);
        }

        [Fact]
        public void Lifting_the_knees_in_place_raises_knee_and_walk_events()
        {
            StartCamera();
            var walk = new GameObject("Cyclist").AddComponent<RollingDataWalkInput>();
            var leftKnee = new List<int>();
            var walkPoints = new List<WalkPoint>();
            walk.OnLeftKneeUp += leftKnee.Add;
            walk.OnWalk += walkPoints.Add;
            var body = Body();

            for (int i = 0; i < 30; i++)
            {
                body[BodyPart.KneeLeft] = new Vector2(-0.15f, i % 10 < 5 ? -0.5f : -0.34f);
                Frame(body);
                walk.UpdateInput();
            }

            // Lifts of 0.16 against a 0.4 shoulder width score well; the other knee stays down.
            Assert.Contains(leftKnee, p => p >= 2);
            Assert.Equal(30, walkPoints.Count);
            Assert.True(walkPoints.Last().IsSpeedUp());
        }

        [Fact]
        public void An_arm_held_out_sideways_counts_after_a_tenth_of_a_second_and_sitting_asks_for_a_straighter_arm()
        {
            StartCamera();
            Global.UserSettings.ActiveStance = SimpleStance.Standing;
            var standing = new ArmLateralRaiseInput(ArmLateralRaiseInput.RaiseType.Outward);
            Global.UserSettings.ActiveStance = SimpleStance.Sitting;
            var sitting = new ArmLateralRaiseInput(ArmLateralRaiseInput.RaiseType.Outward);
            var inward = new ArmLateralRaiseInput(ArmLateralRaiseInput.RaiseType.Inward);
            var hanging = Body();
            var outLevel = Body();
            outLevel[BodyPart.ElbowLeft] = new Vector2(-0.45f, 0.3f);
            outLevel[BodyPart.WristLeft] = new Vector2(-0.7f, 0.3f);
            // Up and out at 50 degrees: within the standing 60 but not the sitting 45.
            var outRaised = Body();
            outRaised[BodyPart.ElbowLeft] = new Vector2(-0.2f - 0.25f * Mathf.Cos(50 * Mathf.Deg2Rad), 0.3f + 0.25f * Mathf.Sin(50 * Mathf.Deg2Rad));
            outRaised[BodyPart.WristLeft] = new Vector2(-0.2f - 0.5f * Mathf.Cos(50 * Mathf.Deg2Rad), 0.3f + 0.5f * Mathf.Sin(50 * Mathf.Deg2Rad));

            void Hold(Dictionary<BodyPart, Vector2> body, int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    Frame(body);
                    standing.Interpret(Input.Skeleton);
                    sitting.Interpret(Input.Skeleton);
                    inward.Interpret(Input.Skeleton);
                }
            }

            Hold(hanging, 2);
            Hold(outLevel, 4);
            Assert.False(standing.LeftHandRaised);
            Hold(outLevel, 4);
            Assert.True(standing.LeftHandRaised);
            Assert.True(sitting.LeftHandRaised);
            Assert.False(inward.LeftHandRaised);
            Assert.False(standing.RightHandRaised);

            // One frame without the pose starts the hold again.
            Hold(hanging, 1);
            Hold(outLevel, 3);
            Assert.False(standing.LeftHandRaised);

            Hold(outRaised, 10);
            Assert.True(standing.LeftHandRaised);
            Assert.False(sitting.LeftHandRaised);
        }

        [Fact]
        public void The_continue_gesture_is_a_hand_above_its_elbow_on_a_playing_side_inside_the_frame()
        {
            StartCamera();
            var gesture = new HandRaiseInput();
            Global.UserSettings.ActivePlayingSide = Side.Right;

            bool Detected(Vector2 leftWrist, Vector2 rightWrist)
            {
                var body = Body();
                body[BodyPart.WristLeft] = leftWrist;
                body[BodyPart.WristRight] = rightWrist;
                Frame(body);
                gesture.Update();
                return gesture.IsGestureDetected;
            }

            var down = new Vector2(0.25f, -0.3f);
            Assert.False(Detected(new Vector2(-0.25f, -0.3f), down));
            // A wrist a third of the shoulder-to-elbow height above its elbow counts.
            Assert.True(Detected(new Vector2(-0.25f, -0.3f), new Vector2(0.25f, 0.15f)));
            Assert.False(Detected(new Vector2(-0.25f, -0.3f), new Vector2(0.25f, 0.05f)));
            // The left hand is not a playing side, and a wrist at the frame's edge is not trusted.
            Assert.False(Detected(new Vector2(-0.25f, 0.5f), down));
            Assert.False(Detected(new Vector2(-0.25f, -0.3f), new Vector2(0.25f, 0.96f)));

            gesture.CheckHandRaiseIsOutsideShoulder = true;
            Assert.False(Detected(new Vector2(-0.25f, -0.3f), new Vector2(0.1f, 0.5f)));
            Assert.True(Detected(new Vector2(-0.25f, -0.3f), new Vector2(0.35f, 0.5f)));

            Global.UserSettings.ActivePlayingSide = Side.Both;
            Assert.True(Detected(new Vector2(-0.35f, 0.5f), down));
        }

        [Fact]
        public void The_tracking_crop_hugs_the_body_with_a_margin_and_opens_when_the_player_is_lost()
        {
            StartCamera();
            TrackingImprovements tracking = Input.TrackingImprovements;
            tracking.BlackBarsEnabled = true;

            Frame(Body());
            Frame(Body());

            // The body spans x -0.25..0.25, widened to the shoulders' centre ±0.3, mapped onto
            // 0..1 with a tenth more either side.
            Assert.True(tracking.Settings.LeftEnabled && tracking.Settings.RightEnabled);
            Assert.Equal(0.25f, tracking.Settings.LeftLimitFraction, 3);
            Assert.Equal(0.75f, tracking.Settings.RightLimitFraction, 3);

            for (int i = 0; i < 60; i++)
            {
                Frame(Body(), confidence: 0.1f);
            }

            Assert.True(tracking.Settings.LeftLimitFraction < 0.05f);
            Assert.True(tracking.Settings.RightLimitFraction > 0.95f);

            tracking.BlackBarsEnabled = false;
            Frame(Body());
            Assert.False(tracking.Settings.LeftEnabled);
            Assert.Equal(0f, tracking.Settings.ShiftAmountFraction);
        }

        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, 4000, MoveNetPredictorKind.Decoupled)]
        [InlineData(RuntimePlatform.OSXPlayer, 16000, MoveNetPredictorKind.Decoupled)]
        [InlineData(RuntimePlatform.Android, 6999, MoveNetPredictorKind.Decoupled)]
        [InlineData(RuntimePlatform.Android, 7000, MoveNetPredictorKind.Lockstep)]
        [InlineData(RuntimePlatform.IPhonePlayer, 2000, MoveNetPredictorKind.Lockstep)]
        [InlineData(RuntimePlatform.LinuxPlayer, 8000, MoveNetPredictorKind.Decoupled)]
        public void The_pose_model_runs_decoupled_on_laptops_and_small_androids_and_in_lockstep_otherwise(
            RuntimePlatform platform, int memoryMb, MoveNetPredictorKind expected)
        {
            Assert.Equal(expected, MoveNetSensor.SelectPredictorKind(platform, memoryMb));
        }

        [Fact]
        public void A_webcam_is_chosen_by_facing_and_kind_then_facing_then_kind_then_first()
        {
            var spec = new WebCamUtil.PreferSpec(WebCamKind.WideAngle, true);

            Assert.Equal(-1, WebCamUtil.SelectPreferredIndex(new (bool, WebCamKind)[0], spec));
            Assert.Equal(2, WebCamUtil.SelectPreferredIndex(new[] { (false, WebCamKind.WideAngle), (true, WebCamKind.Telephoto), (true, WebCamKind.WideAngle) }, spec));
            Assert.Equal(1, WebCamUtil.SelectPreferredIndex(new[] { (false, WebCamKind.WideAngle), (true, WebCamKind.Telephoto) }, spec));
            Assert.Equal(1, WebCamUtil.SelectPreferredIndex(new[] { (false, WebCamKind.Telephoto), (false, WebCamKind.WideAngle) }, spec));
            Assert.Equal(0, WebCamUtil.SelectPreferredIndex(new[] { (false, WebCamKind.Telephoto), (false, WebCamKind.UltraWideAngle) }, spec));
            // Off mobile the first camera is taken whatever it is.
            Assert.Null(WebCamUtil.FindName(null));
        }

        /// <summary>
        /// Feeds the tracker the same knee and shoulder points every 0.1 s frame for the given time.
        /// </summary>
        private static void Walk(WalkPointTracker tracker, float seconds, int leftKnee, int rightKnee, int shoulders)
        {
            for (float t = 0f; t < seconds - 0.001f; t += 0.1f)
            {
                EngineLoop.Tick(0.1f);
                tracker.UpdatePoints(leftKnee, rightKnee, shoulders);
            }
        }

        [Fact]
        public void Walking_in_place_jogs_at_once_climbs_a_step_each_half_second_and_stops_after_half_a_second()
        {
            var tracker = new WalkPointTracker();

            Walk(tracker, 0.1f, 2, 0, 0);
            Assert.Equal(WalkPoint.Two_SpeedUpLow, tracker.WalkPoints);

            // Full knee lifts climb one step after more than half a second, then another.
            Walk(tracker, 0.3f, 4, 4, 0);
            Assert.Equal(WalkPoint.Two_SpeedUpLow, tracker.WalkPoints);
            Walk(tracker, 0.3f, 4, 4, 0);
            Assert.Equal(WalkPoint.Three_SpeedUpMedium, tracker.WalkPoints);
            Walk(tracker, 0.6f, 4, 4, 0);
            Assert.Equal(WalkPoint.Four_SpeedUpHigh, tracker.WalkPoints);

            // Standing still holds the level for half a second, then drops below the current point.
            Walk(tracker, 0.3f, 0, 0, 0);
            Assert.Equal(WalkPoint.Four_SpeedUpHigh, tracker.WalkPoints);
            Walk(tracker, 0.4f, 0, 0, 0);
            Assert.Equal(WalkPoint.Zero_SlowDownQuickly, tracker.WalkPoints);
        }

        [Theory]
        [InlineData(0, 0, 4, WalkPoint.Two_SpeedUpLow)]       // shoulder sway alone reaches jog at most
        [InlineData(1, 0, 1, WalkPoint.Two_SpeedUpLow)]       // small knee and shoulder moves together jog
        [InlineData(1, 0, 0, WalkPoint.One_SlowDownSlowly)]
        [InlineData(0, 2, 1, WalkPoint.Two_SpeedUpLow)]       // the higher knee counts
        public void A_frame_scores_its_highest_knee_or_capped_shoulder_points(int left, int right, int shoulders, WalkPoint expected)
        {
            var tracker = new WalkPointTracker();

            Walk(tracker, 0.1f, left, right, shoulders);

            Assert.Equal(expected, tracker.WalkPoints);
        }
        // ---- Pose data from the sensors ----

        /// <summary>
        /// A browser sensor message: one pose a person, each with all 17 keypoints, the person's
        /// shoulders and hips 40 px either side of centreX.
        /// </summary>
        private static string BrowserMessage(params float[] centreXs)
        {
            string Pose(float cx)
            {
                var points = BodyPartHelper.EnumMapper.Select(p =>
                {
                    float x = p.Key.StartsWith("left") ? cx - 40 : p.Key.StartsWith("right") ? cx + 40 : cx;
                    return string.Format(CultureInfo.InvariantCulture,
                        "{{\"name\":\"{0}\",\"x\":{1},\"y\":240,\"score\":0.9}}", p.Key, x);
                });
                return "{\"score\":0.9,\"keypoints\":[" + string.Join(",", points) + "]}";
            }

            return "{\"cameraFrameResolution\":{\"width\":640,\"height\":480},\"poses\":["
                   + string.Join(",", centreXs.Select(Pose)) + "]}";
        }

        /// <summary>
        /// What the browser sensor does with each message: parse, place, give ids, pick the player.
        /// </summary>
        private static PoseWithId Receive(string message, PoseIdTracker ids, ActivePoseTracker active,
            out List<PoseWithId> poses)
        {
            var data = JsonUtility.FromJson<MoveNetData>(message);
            data.InitializeFully(Time.unscaledTime);
            poses = ids.DetermineIds(data.Poses, Time.unscaledTime);
            return active.DetermineActivePose(poses, Time.unscaledTime);
        }

        [Fact]
        public void A_browser_pose_message_becomes_poses_with_lasting_ids_and_the_player_is_the_most_central()
        {
            var sensor = new GameObject("Browser sensor").AddComponent<BrowserSensor>();

            sensor.ProcessPipeMessage_async(BrowserMessage(100, 330));
            EngineLoop.Tick(0.1f);

            Assert.True(sensor.IsConnected);
            // A newcomer gets an id one at a time: the second person waits for the next message.
            PoseWithId first = Assert.Single(sensor.Poses);
            Assert.Equal(100f / 640 * 2 - 1, first.Data.GetPosition(BodyPart.Nose).x, 3);
            Assert.Equal(0.9f, first.Data.GetConfidence(BodyPart.WristLeft), 3);
            Assert.Equal(new Vector2Int(640, 480), sensor.CameraResolution);

            sensor.ProcessPipeMessage_async(BrowserMessage(110, 320));
            EngineLoop.Tick(0.1f);

            Assert.Equal(2, sensor.Poses.Count);
            Assert.Contains(sensor.Poses, p => p.Id == first.Id && p.Data.GetPosition(BodyPart.Nose).x < -0.5f);
            Assert.True(sensor.HasActivePose);
            Assert.Equal(0f, ActivePoseTracker.GetPosePosition(sensor.ActivePose).x, 3);
            Assert.Equal(100, sensor.Latency);

            // A silent page: the poses go after three seconds, the connection after five.
            EngineLoop.RunFrames(35, 0.1f);
            Assert.Empty(sensor.Poses);
            Assert.False(sensor.HasActivePose);
            Assert.True(sensor.IsConnected);
            EngineLoop.RunFrames(20, 0.1f);
            Assert.Equal(Sensor.SensorStatus.NotConnected, sensor.Status);
        }

        [Fact]
        public void Pose_ids_follow_the_nearest_body_and_are_forgotten_after_three_unseen_seconds()
        {
            var ids = new PoseIdTracker();
            var active = new ActivePoseTracker();

            EngineLoop.Tick(0.1f);
            ulong left = Receive(BrowserMessage(100), ids, active, out _).Id;
            EngineLoop.Tick(0.1f);
            Receive(BrowserMessage(100, 500), ids, active, out var poses);
            ulong right = poses.Single(p => p.Id != left).Id;

            // Listed in the other order, each body keeps the id of the body nearest it.
            EngineLoop.Tick(0.1f);
            Receive(BrowserMessage(480, 120), ids, active, out poses);
            Assert.True(poses.Single(p => p.Id == left).Data.GetPosition(BodyPart.Nose).x < 0);
            Assert.True(poses.Single(p => p.Id == right).Data.GetPosition(BodyPart.Nose).x > 0);
            Assert.Equal(new[] { left, right }.OrderBy(i => i), poses.Select(p => p.Id));

            EngineLoop.Tick(3.1f);
            Receive(BrowserMessage(120), ids, active, out poses);
            Assert.NotEqual(left, poses.Single().Id);
        }

        [Fact]
        public void Sticky_tracking_keeps_the_first_player_over_a_more_central_one_until_gone_for_a_second()
        {
            var ids = new PoseIdTracker();
            var active = new ActivePoseTracker();
            active.SetTrackingMode(ActivePoseTracker.ActivePoseTrackingMode.Sticky);

            EngineLoop.Tick(0.1f);
            ulong first = Receive(BrowserMessage(100), ids, active, out _).Id;
            EngineLoop.Tick(0.1f);
            Assert.Equal(first, Receive(BrowserMessage(100, 320), ids, active, out _).Id);
            Assert.Equal(new[] { first }, active.GetStickyModeTrackedIds());

            // The first player leaves: the central one takes over, and stays when the first returns
            // after more than a second.
            EngineLoop.Tick(0.1f);
            ulong second = Receive(BrowserMessage(320), ids, active, out _).Id;
            Assert.NotEqual(first, second);
            EngineLoop.Tick(1.1f);
            Assert.Equal(second, Receive(BrowserMessage(320), ids, active, out _).Id);

            active.SetTrackingMode(ActivePoseTracker.ActivePoseTrackingMode.Centermost);
            Assert.Null(active.DetermineActivePose(new List<PoseWithId>(), Time.unscaledTime));
        }

        [Fact]
        public void A_pose_with_fewer_keypoints_reads_zero_for_the_missing_ones()
        {
            var data = JsonUtility.FromJson<MoveNetData>(
                "{\"cameraFrameResolution\":{\"width\":640,\"height\":480},\"poses\":[{\"score\":0.5,\"keypoints\":[" +
                "{\"name\":\"nose\",\"x\":320,\"y\":120,\"score\":0.8}]}]}");
            data.InitializeFully(1f);
            PoseData pose = data.Poses.Single();

            Assert.Equal(new Vector2Int(640, 480), data.CameraFrameResolution);
            Assert.Equal(new Vector2(0f, 0.5f), pose.GetPosition(BodyPart.Nose));
            Assert.Equal(0.8f, pose.GetConfidence(BodyPart.Nose), 4);
            Assert.Equal(0f, pose.GetConfidence(BodyPart.EyeLeft));
            Assert.Equal(Vector2.zero, pose.GetRawPosition(BodyPart.AnkleRight));
            Assert.Equal(1f, pose.Timestamp);
        }
    }

    /// <summary>
    /// The game's pose input as it runs: the input manager's MoveNet sensor, its webcam and pose
    /// model. The model stand-in predicts nothing, so each frame writes the model's output itself.
    /// </summary>
    internal sealed class PoseCamera
    {
        private readonly float[,,,] _tensor;

        public MoveNetSensor Sensor { get; }

        /// <summary>
        /// An empty world whose input, settings and agent singletons may be created again.
        /// </summary>
        public static void ResetWorld()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
            Singleton<InputManager>.OneTimeSetupForTest();
            Singleton<AppSettings>.OneTimeSetupForTest();
            Singleton<GlobalBehaviour>.OneTimeSetupForTest();
            Singleton<AIAgentManager>.OneTimeSetupForTest();
        }

        /// <summary>
        /// Starts the input manager and turns the camera on.
        /// </summary>
        public PoseCamera()
        {
            Sensor = (MoveNetSensor)Singleton<InputManager>.Instance.Sensor;
            _tensor = (float[,,,])typeof(MoveNetImagePredictor)
                .GetField("output0", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sensor.poseDetect);
            Sensor.IsUpdateEnabled = true;
            EngineLoop.Tick();
        }

        /// <summary>
        /// A seated body facing the camera, in the skeleton's -1..1 frame space: shoulders at
        /// y 0.3, 0.4 apart, arms hanging, knees at y -0.5.
        /// </summary>
        public static Dictionary<BodyPart, Vector2> Body()
        {
            return new Dictionary<BodyPart, Vector2>
            {
                { BodyPart.Nose, new Vector2(0f, 0.6f) },
                { BodyPart.EyeLeft, new Vector2(-0.05f, 0.65f) }, { BodyPart.EyeRight, new Vector2(0.05f, 0.65f) },
                { BodyPart.EarLeft, new Vector2(-0.1f, 0.62f) }, { BodyPart.EarRight, new Vector2(0.1f, 0.62f) },
                { BodyPart.ShoulderLeft, new Vector2(-0.2f, 0.3f) }, { BodyPart.ShoulderRight, new Vector2(0.2f, 0.3f) },
                { BodyPart.ElbowLeft, new Vector2(-0.25f, 0f) }, { BodyPart.ElbowRight, new Vector2(0.25f, 0f) },
                { BodyPart.WristLeft, new Vector2(-0.25f, -0.3f) }, { BodyPart.WristRight, new Vector2(0.25f, -0.3f) },
                { BodyPart.HipLeft, new Vector2(-0.15f, -0.2f) }, { BodyPart.HipRight, new Vector2(0.15f, -0.2f) },
                { BodyPart.KneeLeft, new Vector2(-0.15f, -0.5f) }, { BodyPart.KneeRight, new Vector2(0.15f, -0.5f) },
                { BodyPart.AnkleLeft, new Vector2(-0.15f, -0.9f) }, { BodyPart.AnkleRight, new Vector2(0.15f, -0.9f) },
            };
        }

        /// <summary>
        /// One webcam frame: the model reports the body (as MoveNet does: y, x and score per
        /// keypoint, in 0..1 of the mirrored 4:3 image), the webcam hands the sensor its texture, and
        /// the engine runs a frame.
        /// </summary>
        public void Frame(Dictionary<BodyPart, Vector2> body, float confidence = 0.9f)
        {
            const float aspect = 4f / 3f;
            foreach (BodyPart part in BodyPartHelper.BodyPartList)
            {
                Vector2 p = body[part];
                _tensor[0, 0, (int)part, 0] = (1f - p.y / aspect) / 2f;
                _tensor[0, 0, (int)part, 1] = (1f - p.x) / 2f;
                _tensor[0, 0, (int)part, 2] = confidence;
            }

            // The model runs on its own thread: a frame that finds it busy is dropped, as in the game,
            // so the webcam frame is handed on until the sensor has taken this pose (or lost the
            // player, for a pose below the sensor's confidence).
            PoseData before = Sensor.ActivePose;
            bool Taken() => confidence < 0.15f ? !Sensor.HasActivePose : !ReferenceEquals(before, Sensor.ActivePose);
            var webcam = Sensor.GetComponent<WebCamInput>();
            int tries = 0;
            do
            {
                webcam.OnTextureUpdate.Invoke(new RenderTexture(640, 480, 0));
                if (!Taken())
                {
                    Thread.Sleep(1);
                }
            }
            while (!Taken() && ++tries < 500);

            EngineLoop.Tick();
        }
    }
}
