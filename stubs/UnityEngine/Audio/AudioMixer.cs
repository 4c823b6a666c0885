// Stand-in for Unity's audio mixer (UnityEngine.Audio), written from the callers in this repository.
// Exposed parameters keep the values set; a mixer has its Master group; no sound is mixed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        public AudioMixer()
        {
            _groups.Add(new AudioMixerGroup(this, "Master"));
        }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name ?? string.Empty, out value);

        /// <summary>The groups whose path (Master/…/Name) contains the given sub-path.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            _groups.Where(g => Path(g).IndexOf(subPath ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

        private static string Path(AudioMixerGroup group) => group.name == "Master" ? "Master" : "Master/" + group.name;
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}
