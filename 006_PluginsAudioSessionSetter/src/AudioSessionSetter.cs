/*
 * Unity component that calls SetAudioSession once when it wakes. Here both setters have empty
 * bodies, and the description getter always returns a fixed non-iOS string.
 */
using UnityEngine;


namespace Plugins.AudioSessionSetter
{
    public class AudioSessionSetter : MonoBehaviour
    {
        private void Awake()
        {
            SetAudioSession();
        }

        public static void SetAudioSession()
        {
        }
        
        public static void SetAudioSessionForRecording()
        {
        }
        
        public static string GetAudioSessionDescription()
        {
            return "n/a (non-iOS)";
        }
    }
}
