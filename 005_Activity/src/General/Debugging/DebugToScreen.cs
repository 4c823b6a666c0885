/*
 * Draws any value as a text label through Unity's immediate-mode GUI. Every overload ends in the
 * three-argument one, so calls belong inside OnGUI and must be repeated on each frame the text
 * should stay visible.
 */
using System;
using UnityEngine;

namespace General.Debugging
{
    // https://answers.unity.com/questions/47282/show-debug-messages-in-screen-without-gui.html
    public static class DebugToScreen
    {
        private static readonly GUIStyle WatchLogDefaultStyle = new GUIStyle
            {fontSize = 35, normal = {textColor = Color.magenta}, alignment = TextAnchor.LowerCenter};

        private const int WatchLogDefaultPosFromBottom = 150;
        
        public static void OnGUIWatchLog(Rect position, object message, GUIStyle style)
        {
            // Convert parameter to string:
            string str = Convert.ToString(message);
        
            // Display the formatted message:
            GUI.Label(position, str, style);
        }

        public static void OnGUIWatchLog(Rect position, object message)
        {
            OnGUIWatchLog(position, message, WatchLogDefaultStyle);
        }
    
        public static void OnGUIWatchLog(object message)
        {
            // On a 1080-pixel-high screen this is a full-width band from y 930 to 1080, with y
            // measured from the top.
            OnGUIWatchLog(new Rect(0, Screen.height - WatchLogDefaultPosFromBottom, Screen.width, 150), message, WatchLogDefaultStyle);
        }
    }
}
