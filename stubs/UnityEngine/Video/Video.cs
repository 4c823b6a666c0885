// Stand-in for Unity's video playback (UnityEngine.Video), written from the callers in this repository.
// Settings are kept and the player knows whether it was told to play; no video is decoded or shown.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly HashSet<ushort> _muted = new HashSet<ushort>();

        /// <summary>
        /// Never raised in this stub; Unity raises it when playback reaches the clip's end.
        /// </summary>
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>
        /// Ignores both arguments here, unlike Unity, which sets that track's volume.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
            if (mute) _muted.Add(trackIndex);
            else _muted.Remove(trackIndex);
        }

        public bool GetDirectAudioMute(ushort trackIndex) => _muted.Contains(trackIndex);
    }
}
