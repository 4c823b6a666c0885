// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener, AudioSettings, Microphone): written
// from the callers in this repository. Members only: no sound is made. A clip keeps the samples set on it; a source
// keeps its settings, reports playing from Play until the clip's length has passed (time advancing with the frame
// clock); the one microphone records silence.
using System;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0f : (float)samples / frequency;
        /// <summary>
        /// Always DecompressOnLoad in this stub, whatever load type Unity would report for the
        /// clip.
        /// </summary>
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) =>
            Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive.");
            var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
            // The stream flag is ignored and the reader callback runs once, over the whole sample
            // buffer, at creation; in Unity a streamed clip calls it again whenever playback needs
            // more data.
            pcmreadercallback?.Invoke(clip._data);
            return clip;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length && start + i < _data.Length; i++) _data[start + i] = data[i];
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length; i++) data[i] = start + i < _data.Length ? _data[start + i] : 0f;
            return true;
        }

        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
    }

    public sealed class AudioSource : Behaviour
    {
        private float _startedAt = -1f;
        private bool _paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (_startedAt < 0f || _paused) return false;
                if (loop || clip == null) return clip != null;
                return Time.unscaledTime - _startedAt < clip.length / Math.Max(Math.Abs(pitch), 1e-3f);
            }
        }

        public float time
        {
            // This time keeps running while the source is paused, wraps round the clip's length
            // even without loop, and is not scaled by pitch; in Unity time stops on pause and
            // advances at the pitch.
            get => _startedAt < 0f || clip == null ? 0f : Mathf.Repeat(Time.unscaledTime - _startedAt, Math.Max(clip.length, 1e-6f));
            // Setting time on a stopped source that has a clip makes isPlaying report true until
            // the clip's length has passed; in Unity setting time does not start playback.
            set => _startedAt = Time.unscaledTime - value;
        }

        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set { if (clip != null) time = (float)value / clip.frequency; } }

        public void Play() { if (clip != null) { _startedAt = Time.unscaledTime; _paused = false; } }
        /// <summary>
        /// The delay is ignored and playback starts at once; in Unity it is a delay in samples at
        /// 44.1 kHz.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { if (clip != null) { _startedAt = Time.unscaledTime + delay; _paused = false; } }
        public void Stop() { _startedAt = -1f; _paused = false; }
        public void Pause() => _paused = true;
        /// <summary>
        /// PlayOneShot and PlayClipAtPoint make no sound and change no state here, so isPlaying and
        /// time are unaffected; Unity plays the clip, PlayClipAtPoint through a temporary object it
        /// creates at the position.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        /// <summary>
        /// The output and spectrum buffers come back all zeros here, from sources and listener
        /// alike; Unity fills them from the sound being played.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }

    public sealed class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        private static AudioConfiguration _config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512 };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
        public static int outputSampleRate => _config.sampleRate;
        public static AudioSpeakerMode speakerMode { get => _config.speakerMode; set => _config.speakerMode = value; }

        public static bool Reset(AudioConfiguration config)
        {
            _config = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }
    }

    // One microphone is attached and it hears silence: Start gives a silent clip of the length and rate asked, and
    // the recording position moves on with the wall clock (wrapping round a looping clip) until End.
    public sealed class Microphone
    {
        private static AudioClip _clip;
        private static bool _loop;
        private static double _startedAt;

        public static string[] devices => new[] { "Microphone" };
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            _loop = loop;
            _startedAt = Time.realtimeSinceStartupAsDouble;
            return _clip;
        }
        public static void End(string deviceName) { _clip = null; }
        public static bool IsRecording(string deviceName) => _clip != null && (_loop || Recorded < _clip.samples);
        public static int GetPosition(string deviceName) => _clip == null ? 0 : (int)(_loop ? Recorded % _clip.samples : Math.Min(Recorded, _clip.samples));
        private static long Recorded => (long)((Time.realtimeSinceStartupAsDouble - _startedAt) * _clip.frequency);
    }
}
