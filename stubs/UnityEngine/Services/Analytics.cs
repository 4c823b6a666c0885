// Stand-in for Unity Gaming Services' analytics package (Unity.Services.Analytics), written from the
// callers in this repository: events are recorded in memory (the last few hundred) and never sent.
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Core;

namespace Unity.Services.Analytics
{
    /// <summary>An analytics event: a name and its parameters.</summary>
    public abstract class Event
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        protected Event(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, object> Parameters => _parameters;

        protected void SetParameter(string name, string value) => _parameters[name] = value;
        protected void SetParameter(string name, int value) => _parameters[name] = value;
        protected void SetParameter(string name, long value) => _parameters[name] = value;
        protected void SetParameter(string name, float value) => _parameters[name] = value;
        protected void SetParameter(string name, double value) => _parameters[name] = value;
        protected void SetParameter(string name, bool value) => _parameters[name] = value;

        internal void SetObject(string name, object value) => _parameters[name] = value;
        internal object GetObject(string name) => _parameters.TryGetValue(name, out var value) ? value : null;
    }

    /// <summary>An event with free-form parameters, filled by collection initialisers, Add or the indexer.</summary>
    public class CustomEvent : Event, IEnumerable<KeyValuePair<string, object>>
    {
        public CustomEvent(string name) : base(name) { }

        public object this[string key]
        {
            get => GetObject(key);
            set => SetObject(key, value);
        }

        public void Add(string key, object value) => SetObject(key, value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IAnalyticsService
    {
        void StartDataCollection();
        void StopDataCollection();
        void RecordEvent(Event e);
        void RecordEvent(string eventName);
        void Flush();
    }

    public static class AnalyticsService
    {
        private static readonly Recorder _instance = new Recorder();

        public static IAnalyticsService Instance => _instance;

        /// <summary>Keeps the recorded events in memory; nothing leaves the machine.</summary>
        private sealed class Recorder : IAnalyticsService
        {
            private const int Kept = 500;
            private readonly Queue<Event> _recorded = new Queue<Event>();
            private bool _collecting;

            public void StartDataCollection()
            {
                ThrowIfNotInitialized();
                _collecting = true;
            }

            public void StopDataCollection() => _collecting = false;

            public void RecordEvent(Event e)
            {
                ThrowIfNotInitialized();
                if (!_collecting || e == null) return;
                lock (_recorded)
                {
                    _recorded.Enqueue(e);
                    while (_recorded.Count > Kept) _recorded.Dequeue();
                }
            }

            public void RecordEvent(string eventName) => RecordEvent(new CustomEvent(eventName));

            public void Flush()
            {
                // Flush drops the kept events in this stub, whereas Unity's Flush sends the queued
                // events to the service.
                lock (_recorded) _recorded.Clear();
            }

            private static void ThrowIfNotInitialized()
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    throw new ServicesInitializationException("Unity Services are not initialized: call UnityServices.InitializeAsync() first.");
            }
        }
    }
}
