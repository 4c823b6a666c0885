/*
 * Pairs a sampled float with the time it was taken; both are read-only to other code.
 */
namespace Activity.SlalomEasy
{
    internal struct ValueWithTimestamp
    {
        public ValueWithTimestamp(float value, float timestamp)
        {
            Value = value;
            Timestamp = timestamp;
        }

        public float Value { get; private set; }
        public float Timestamp { get; private set; }
    }
}
