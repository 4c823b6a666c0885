using System.Runtime.InteropServices;
using UnityEngine;

namespace General
{
    /// <summary>
    /// Wraps the native VolumeControl plugin; every call first checks that an audio device exists.
    /// </summary>
    public static class SystemVolumeControl
    {
        public enum VolumeUnit
        {
            Decibel,
            Scalar
        };

        //GetIsAudioDeviceConnected
        [DllImport("VolumeControl", EntryPoint = "GetIsAudioDeviceConnected")]
        private static extern bool GetIsAudioDeviceConnected();

        /// <summary>
        /// The delegates are bound once in the static constructor.
        /// </summary>
        private static readonly AudioDeviceConnectedDelegate audioDeviceConnected;

        //GetSystemVolume
        [DllImport("VolumeControl", EntryPoint = "GetSystemVolume")]
        private static extern float GetSystemVolume(VolumeUnit vUnit);

        private static readonly SystemVolumeDelegate systemVolume;

        //SetSystemVolume
        [DllImport("VolumeControl", EntryPoint = "SetSystemVolume")]
        private static extern void SetSystemVolume(double newVolume, VolumeUnit vUnit);

        private static readonly SetVolumeDelegate changeVolume;

        //GetIsMuted
        [DllImport("VolumeControl", EntryPoint = "GetIsMuted")]
        private static extern bool GetIsMuted();

        private static readonly IsMutedDelegate isMuted;

        //SetMuted
        [DllImport("VolumeControl", EntryPoint = "SetMuted")]
        private static extern float SetMuted(bool muted);

        private static readonly MuteDelegate mute;

        // Define function signatures (as delegates) that match the DLL's exported
        // function's signatures
        private delegate bool AudioDeviceConnectedDelegate();

        private delegate float SystemVolumeDelegate(VolumeUnit vUnit);

        private delegate void SetVolumeDelegate(double newVolume, VolumeUnit vUnit);

        private delegate bool IsMutedDelegate();

        private delegate float MuteDelegate(bool muted);

        //This is how we'll bind the delegate to the DLL's exported function
        // (e.g. attach the delegate to the corresponding function in the dll)
        static SystemVolumeControl()
        {
            // The static constructor calls the plugin, so the first use of this class fails if the
            // library cannot be loaded.
            changeVolume = SetSystemVolume;
            audioDeviceConnected = GetIsAudioDeviceConnected;
            systemVolume = GetSystemVolume;
            isMuted = GetIsMuted;
            mute = SetMuted;

            // No warning in the editor, where a missing device is expected.
            if (audioDeviceConnected() == false && !Application.isEditor)
            {
                Debug.LogWarning("Could not locate an audio device. Possible driver issue, or no plugged in device");
            }
        }

        //A user friendly method to call the dll's exported method
        //  NOTE: this function only works if your user has a driver installed for an audio device, otherwise it will return false
        public static bool GetIsSystemMuted()
        {
            //only attempt to get the volume if there is a sound (driver) found (see "GetIsAudioDeviceConnected" above)
            if (!audioDeviceConnected())
            {
                // With no device, reports "not muted" rather than calling the plugin.
                return false;
            }

            return isMuted();
        }

        public static void SetSystemMuted(bool muted)
        {
            //only attempt to get the volume if there is a sound (driver) found (see "GetIsAudioDeviceConnected" above)
            if (!audioDeviceConnected())
            {
                return;
            }

            mute(muted);
        }

        public static float GetVolume(VolumeUnit vUnit)
        {
            //only attempt to get the volume if there is a sound (driver) found (see "GetIsAudioDeviceConnected" above)
            if (!audioDeviceConnected())
            {
                // With no device returns 0, which cannot be told apart from a real zero volume.
                return 0;
            }

            return systemVolume(vUnit);
        }

        public static void SetVolume(float newVolume, VolumeUnit vUnit)
        {
            //only attempt to get the volume if there is a sound (driver) found (see "GetIsAudioDeviceConnected" above)
            if (!audioDeviceConnected())
            {
                // With no device the request is silently dropped.
                return;
            }

            // The float is widened to double for the native signature.
            changeVolume(newVolume, vUnit);
        }
    }
}
