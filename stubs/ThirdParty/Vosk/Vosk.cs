// Stand-in for the Vosk offline speech recogniser (Vosk.Model, Vosk.VoskRecognizer): it recognises
// nothing. A model loads only from a folder that exists; the recogniser never reaches a final result,
// and its result is always the empty text.
using System;
using System.IO;

namespace Vosk
{
    public class Model : IDisposable
    {
        public Model(string modelPath)
        {
            if (!Directory.Exists(modelPath))
                throw new IOException("Failed to create a model: no model folder at '" + modelPath + "'.");
        }

        public void Dispose()
        {
        }
    }

    public class VoskRecognizer : IDisposable
    {
        public VoskRecognizer(Model model, float sampleRate, string grammar)
        {
        }

        public void SetWords(bool words)
        {
        }

        /// <summary>Takes the audio; no final result is ever reached.</summary>
        public bool AcceptWaveform(byte[] data, int len) => false;

        /// <summary>The empty recognition result.</summary>
        public string Result() => "{\n  \"text\" : \"\"\n}";

        public void Dispose()
        {
        }
    }
}
