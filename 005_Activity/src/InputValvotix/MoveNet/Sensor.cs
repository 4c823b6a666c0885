using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    /// <summary>
    /// Base contract for a pose-tracking sensor. Subclasses report status through the Notify
    /// methods and raise the events; the virtual properties return fixed defaults until overridden.
    /// </summary>
    public abstract class Sensor : General.ValvotixMonoBehaviour
    {
        /// <summary>
        /// Matches WebCamInput.TargetAspectRatio (4 / 3f); keep both the same.
        /// </summary>
        public const float DefaultAspectRatio = 1.3333334f; // 4/3
        public const float IsConnectedTime = 5f;

        /// <summary>
        /// If false, when doing GetStickyModeTrackedIds, these poses
        /// will be skipped until they are active.
        /// </summary>
        public abstract bool HasActivePose { get; }

        public virtual SensorStatus Status { get; protected set; } = SensorStatus.NotConnected;

        public bool IsInitializing =>
            Status is SensorStatus.NotConnected or SensorStatus.Initializing;

        /// <summary>
        /// Relies on the declaration order of SensorStatus: every value after Ready (Connected and
        /// all errors) counts as active or errored.
        /// </summary>
        public bool IsActiveOrErrored => Status > SensorStatus.Ready;
        /// <summary>
        /// Every status from ErrorWebcamNotFound onward is an error, so new error values must be
        /// appended after it and new non-error values inserted before it.
        /// </summary>
        public bool IsErrored => Status >= SensorStatus.ErrorWebcamNotFound;
        public bool IsConnected => Status == SensorStatus.Connected;

        public virtual bool IsUpdateEnabled { get; set; } = true;

        /// <summary>
        /// Given the available statuses, this method returns a tracked persons
        /// id sorted in the order of importance.
        /// </summary>
        public abstract IEnumerable<ulong> GetStickyModeTrackedIds();

        /// <summary>
        /// Get the camera texture. Returns null if not connected.
        /// </summary>
        public abstract Texture GetCameraTexture();

        /// <summary>
        /// Resets the sensor.
        /// </summary>
        public abstract void ResetSensor();

        public abstract void LoadModel(bool force = false);

        /// <summary>
        /// Reset the model, if any.
        /// </summary>
        public abstract void ResetModel();

        public abstract void StartCapture();

        public abstract void StopCapture();
        public abstract void ToggleDebugSensorFPS(int divider);

        public abstract void NotifyInitializing();
        public abstract void NotifyInitialized();
        public abstract void NotifyReady();
        public abstract void NotifyError();
        public abstract void NotifyWebcamError([CanBeNull] string errorCode);
        public abstract void ProcessPipeMessage_async(string message);
        public abstract void NotifyModelLoading();
        public abstract void NotifyCameraChanged([CanBeNull] string name);
        /// <summary>
        /// The list of all available webcams.
        /// </summary>
        /// <returns>
        /// Null if webcam list was not updated.
        /// </returns>
        public abstract List<string> GetAvailableWebcams();

        public abstract void ChangeActiveWebcam(string name);
        /// <summary>
        /// Name of the currently active webcam.
        /// </summary>
        /// <returns></returns>
        public abstract string GetActiveWebcam();

        public abstract void SetCameraMirroring(bool mirrored);

        public abstract event Action<List<string/*WebcamName*/>> OnWebcamsUpdated;
        public abstract event Action<string /*WebcamName*/> OnActiveWebcamChanged;
        public abstract event Action<SensorStatus> OnStatusChange;
        public abstract event Action<bool> OnShouldReset;
        public abstract event Action<bool/*recalibrate?*/> OnShouldStartCapture;
        public abstract event Action<bool/*force?*/> OnShouldLoadModel;
        public abstract event Action<ActivePoseTracker.ActivePoseTrackingMode> OnActivePoseTrackingModeSet;

        public virtual ActivePoseTracker.ActivePoseTrackingMode ActivePoseTrackingMode { get; set; }
        public virtual int Latency { get; protected set; }
        /// <summary>
        /// Each access returns a new empty PoseData, so callers should not hold on to it expecting
        /// updates.
        /// </summary>
        public virtual PoseData ActivePose => new PoseData();

        /// <summary>
        /// List of all active poses.
        /// </summary>
        public virtual IList<PoseWithId> Poses => new List<PoseWithId>();
        public virtual IList<PoseData> RawPoses => new List<PoseData>();
        public virtual int FPS => 30;
        /// <summary>
        /// Fixed default reported until a subclass supplies the real resolution.
        /// </summary>
        public virtual Vector2Int CameraResolution => new Vector2Int(1920, 1080);
        public virtual int DebugMoveNetAmountFramesToSkip => 1;
        public virtual int LatencyAverage => 1;
        public virtual int LatencyStandardDeviation => 1;
        public virtual float ActivePoseTimestamp => 0f;

        /// <summary>
        /// The target ratio the sensor returns poses associated with.
        /// </summary>
        public virtual float TargetAspectRatio { get; set; } = DefaultAspectRatio;

        /// <summary>
        /// Order matters: the comparisons in IsActiveOrErrored and IsErrored depend on it. Normal
        /// progression runs from NotConnected through Connected, and errors come last.
        /// </summary>
        public enum SensorStatus
        {
            NotConnected,
            Initializing,
            Initialized,
            ModelLoading,
            Ready,
            Connected,
            ErrorWebcamNotFound,
            ErrorWebcamNotReadable,
            ErrorWebcam,
            Error
        }
    }
}
