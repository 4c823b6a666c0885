/*
 * Holds an encouragement message with an ID, a priority and an optional narrator key, plus a
 * lifetime that callers count down with UpdateLifetime. It becomes Expired once the remaining time
 * reaches zero or below.
 */
using System;

namespace UI.InGameUI
{
    public class EncouragementMessage
    {
        public string ID { get; }
        public string Message { get; }
        public int Priority { get; }
        public string NarratorKey { get; }
        public bool Expired => _lifeTime.TotalSeconds <= 0;
        private TimeSpan _lifeTime;

        public EncouragementMessage(string iD, string message, int priority, TimeSpan lifeTime, string narratorKey = null)
        {
            ID = iD;
            Message = message;
            Priority = priority;
            _lifeTime = lifeTime;
            NarratorKey = narratorKey;
        }

        public void UpdateLifetime(float deltaTime)
        {
            _lifeTime -= TimeSpan.FromSeconds(deltaTime);
        }
    }
}
