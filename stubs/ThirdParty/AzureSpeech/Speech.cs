// Stand-in for the Azure speech SDK (Microsoft.CognitiveServices.Speech and .Audio): it recognises
// nothing. No speech service can be reached from here, so a recognizer that is started reports at once
// that it was cancelled with a connection error, then that its session stopped; audio pushed to it is
// dropped.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public enum PropertyId
    {
        SpeechServiceConnection_InitialSilenceTimeoutMs,
        SpeechServiceConnection_EndSilenceTimeoutMs
    }

    public enum ResultReason
    {
        NoMatch,
        RecognizingSpeech,
        RecognizedSpeech
    }

    public enum CancellationReason
    {
        Error,
        EndOfStream
    }

    public class SpeechConfig
    {
        private readonly Dictionary<PropertyId, string> _properties = new Dictionary<PropertyId, string>();

        private SpeechConfig(string region)
        {
            Region = region;
        }

        internal string Region { get; }

        public string SpeechRecognitionLanguage { get; set; } = "en-US";

        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new SpeechConfig(region);

        public void SetProperty(PropertyId id, string value)
        {
            _properties[id] = value;
        }
    }

    public class SpeechRecognitionResult
    {
        internal SpeechRecognitionResult(ResultReason reason, string text)
        {
            Reason = reason;
            Text = text;
        }

        public ResultReason Reason { get; }

        public string Text { get; }
    }

    public class SessionEventArgs : EventArgs
    {
    }

    public class SpeechRecognitionEventArgs : SessionEventArgs
    {
        internal SpeechRecognitionEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }

        public SpeechRecognitionResult Result { get; }
    }

    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        internal SpeechRecognitionCanceledEventArgs(CancellationReason reason, string errorDetails)
            : base(new SpeechRecognitionResult(ResultReason.NoMatch, string.Empty))
        {
            Reason = reason;
            ErrorDetails = errorDetails;
        }

        public CancellationReason Reason { get; }

        public string ErrorDetails { get; }
    }

    public class SpeechRecognizer : IDisposable
    {
        private readonly SpeechConfig _config;

        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _config = speechConfig;
        }

        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;
        public event EventHandler<SessionEventArgs> SessionStopped;

        /// <summary>Starts a session that cannot reach the service: it is cancelled with an error, then stops.</summary>
        public Task StartContinuousRecognitionAsync()
        {
            Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(CancellationReason.Error,
                "Connection failed: the speech service in region '" + _config.Region + "' cannot be reached from here."));
            SessionStopped?.Invoke(this, new SessionEventArgs());
            return Task.CompletedTask;
        }

        public Task StopContinuousRecognitionAsync() => Task.CompletedTask;

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioStreamFormat
    {
        public static AudioStreamFormat GetWaveFormatPCM(uint samplesPerSecond, byte bitsPerSample, byte channels) => new AudioStreamFormat();
    }

    public class AudioInputStream : IDisposable
    {
        public static PushAudioInputStream CreatePushStream(AudioStreamFormat format) => new PushAudioInputStream();

        public void Dispose()
        {
        }
    }

    public class PushAudioInputStream : AudioInputStream
    {
        /// <summary>Drops the audio: there is no recognizer to hear it.</summary>
        public void Write(byte[] dataBuffer)
        {
        }
    }

    public class AudioConfig : IDisposable
    {
        public static AudioConfig FromStreamInput(AudioInputStream audioStream) => new AudioConfig();

        public void Dispose()
        {
        }
    }
}
