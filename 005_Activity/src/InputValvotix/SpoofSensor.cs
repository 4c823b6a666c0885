/*
 * A sensor that captures nothing: it has no camera, model or webcam, yet it still satisfies every
 * member of the Sensor contract, so the rest of the input pipeline runs unchanged. Every event
 * starts with an empty handler, so raising one with no subscribers does nothing instead of
 * throwing. Most operations only log a warning and return. Its queries give fixed answers: an
 * active pose is always reported, ID 0 is the only tracked ID, there is no camera texture and
 * there are no webcams.
 */
using System;
using System.Collections.Generic;


using InputValvotix.MoveNet;

using UnityEngine;

namespace InputValvotix
{

    public class SpoofSensor : Sensor
    {
        // Events //
        public override event Action<List<string>> OnWebcamsUpdated = (b) => { };
        /// <summary>
        /// Each event is initialised with a do-nothing lambda, so code that invokes it directly
        /// never hits a null delegate.
        /// </summary>
        public override event Action<string> OnActiveWebcamChanged = (b) => { };
        public override event Action<SensorStatus> OnStatusChange = (b) => { };

        /// <summary>
        /// Reserved for any code that should run when the sensor is reset.
        /// </summary>
        public override event Action<bool> OnShouldReset = (b) => { };

        /// <summary>
        /// Reserved for when the sensor starts running
        /// </summary>
        public override event Action<bool> OnShouldStartCapture = (b) => { };

        /// <summary>
        /// Notify of the model loading
        /// </summary>
        public override event Action<bool> OnShouldLoadModel = (b) => { };

        /// <summary>
        /// Notify that we set the Active Pose Tracking Mode 
        /// </summary>
        public override event Action<ActivePoseTracker.ActivePoseTrackingMode> OnActivePoseTrackingModeSet = (m) => { };

       /// <summary>
       /// A new one-element list containing ID 0 is built on each call, so callers may modify it
       /// without affecting later results.
       /// </summary>
       public override IEnumerable<ulong> GetStickyModeTrackedIds()
        {
            var IDS = new List<ulong>();
            IDS.Add(0);
            return IDS;
        }

        public override Texture GetCameraTexture()
        {
            // There is no camera frame to show, so any consumer must cope with a null texture.
            return null;
        }

        /// <summary>
        /// Being always true makes pose consumers behave as if a person is in view at all times.
        /// </summary>
        public override bool HasActivePose => true; // for debugging purporse

        /// <summary>
        /// From here to NotifyModelLoading, each lifecycle and notification method only logs a
        /// warning; none changes state or raises the events above.
        /// </summary>
        public override void ResetSensor()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void LoadModel(bool force)
        {
            Debug.LogWarning("No Model used for SpoofSensor class");
        }

        public override void ResetModel()
        {
            Debug.LogWarning("No Model to reset for SpoofSensor class");
        }

        public override void StartCapture()
        {
            Debug.LogWarning("No Camera used in SpoofSensor class");
        }

        public override void StopCapture()
        {
            Debug.LogWarning("No Camera used in SpoofSensor class");
        }

        public override void ToggleDebugSensorFPS(int divider)
        {
            Debug.LogWarning("No MoveNet to slow down for SpoofSensor in Debug Mode");
        }

        public override void NotifyInitializing()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void NotifyError()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void ProcessPipeMessage_async(string message)
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void NotifyWebcamError(string errorCode)
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void NotifyInitialized()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void NotifyReady()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        public override void NotifyModelLoading()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }


        //  Camera Webcam Related Functions
        public override List<string> GetAvailableWebcams()
        {
            return new List<string>(); // return empty list, caller must check this scenario
        }

        /// <summary>
        /// Unlike its neighbours, this ignores the name silently and logs nothing.
        /// </summary>
        public override void ChangeActiveWebcam(string name)
        {
        }

        public override string GetActiveWebcam()
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
            // An empty string, not null, is returned, so string calls on the result do not fail.
            return "";
        }

        public override void SetCameraMirroring(bool mirrored)
        {
            // Mirroring has no effect, since there is no camera image to flip.
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }

        /// <summary>
        /// Called when camera was successfuly changed, call this only using Sensors Implementing Class
        /// </summary>
        /// <param name="name"></param>
        public override void NotifyCameraChanged(string name)
        {
            Debug.LogWarning("Sensor not implemented for SpoofSensor class");
        }
    }

}
