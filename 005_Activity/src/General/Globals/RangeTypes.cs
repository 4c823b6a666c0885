using System;

namespace General.Globals
{
    /// <summary>
    /// A half-open span from LowerBound (in) to UpperBound (out), ordered by its lower bound and
    /// then its upper bound.
    /// </summary>
    public class Range<T> : IComparable<Range<T>> where T : IComparable<T>
    {
        public T LowerBound { get; }
        public T UpperBound { get; }

        public Range(T from, T to)
        {
            LowerBound = from;
            UpperBound = to;
        }

        public bool Contains(T item) => LowerBound.CompareTo(item) <= 0 && item.CompareTo(UpperBound) < 0;

        public bool Contains(Range<T> range) => LowerBound.CompareTo(range.LowerBound) <= 0 && range.UpperBound.CompareTo(UpperBound) <= 0;

        public bool Overlaps(Range<T> range) => LowerBound.CompareTo(range.UpperBound) < 0 && range.LowerBound.CompareTo(UpperBound) < 0;

        /// <summary>
        /// True when the two overlap or one ends where the other begins.
        /// </summary>
        public bool IsContiguousWith(Range<T> range) => LowerBound.CompareTo(range.UpperBound) <= 0 && range.LowerBound.CompareTo(UpperBound) <= 0;

        public int CompareTo(Range<T> other)
        {
            int lower = LowerBound.CompareTo(other.LowerBound);
            return lower != 0 ? lower : UpperBound.CompareTo(other.UpperBound);
        }

        /// <summary>
        /// The span from the lower of the two lower bounds to the higher of the two upper bounds.
        /// </summary>
        public static Range<T> operator |(Range<T> a, Range<T> b)
        {
            T from = a.LowerBound.CompareTo(b.LowerBound) <= 0 ? a.LowerBound : b.LowerBound;
            T to = a.UpperBound.CompareTo(b.UpperBound) >= 0 ? a.UpperBound : b.UpperBound;
            return new Range<T>(from, to);
        }

        public override string ToString() => $"[{LowerBound}, {UpperBound})";
    }

    /// <summary>
    /// A range that carries a value.
    /// </summary>
    public class Range<TKey, TValue> : Range<TKey> where TKey : IComparable<TKey>
    {
        public TValue Value { get; }

        public Range(TKey from, TKey to, TValue value) : base(from, to)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Values laid over consecutive indexes from a start index: one value per index in the range.
    /// </summary>
    public class RangeArray<T> : Range<int>
    {
        public T[] Values { get; }

        public RangeArray(int startIndex, T[] values) : base(startIndex, startIndex + values.Length)
        {
            Values = values;
        }
    }
}
