using UnityEngine;

namespace General
{
    public abstract class Constants
    {
        public const string SingletonTag = "Singleton";
        public const string NiceJobFeedbackCode = "_feedback_general_nicejob";

        // Score in range [0,1], but this is what we found to work well in practice
        public const float BrowserSensorMinCropKeypointScore = 0.2f;
        
        /// <summary>
        /// Channels are given as 0-255 and divided by 255 because Color takes values from 0 to 1;
        /// for example 166 becomes about 0.65.
        /// </summary>
        public static readonly Color ColourJaltadorGreen = new Color(0, (float)166 / 255, (float)81 / 255);
        public static readonly Color ColourJaltadorYellow = new Color((float) 246 / 255, (float) 202 / 255, (float) 93 / 255);
        public static readonly Color ColourJaltadorOrange = new Color((float)253 / 255, (float)153 / 255, (float)85 / 255);
    }
}
