using System;
using System.Collections.Generic;

namespace General.Pain
{
    // One pain observation — the app's record of a moment of pain.
    [Serializable]
    public class PainLogEntry
    {
        /// <summary>
        /// Every entry created in this code has a level of 0 or more.
        /// </summary>
        public int       PainLevel;
        public string    PainArea;
        /// <summary>
        /// Always UTC; the newest entry is chosen by comparing this field.
        /// </summary>
        public DateTime  TimestampUtc;
        public string    UserStatement;
        public List<string> ConversationContext;
    }
}
