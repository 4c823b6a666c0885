/*
 * Set-style queries over sequences of ranges: containment, sorting, merging, overlap filtering and
 * search, plus checked factory methods. Each query is written once for Range<T>. The Range<TKey,
 * TValue> and RangeArray<T> overloads pass their input through MakeCovariant, which re-yields each
 * element as Range<TKey> or Range<int>, and then call that version. Containment of a whole range
 * chains Overlapped, Coalesce and Sort, so coverage split over adjacent pieces still counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine.Assertions;

namespace General.Globals
{
    public static class Range
    {
        /// <summary>
        /// Builds an array whose first element sits at startIndex, and asserts that startIndex is
        /// not negative and that values has at least one element.
        /// </summary>
        public static RangeArray<T> Create<T>(int startIndex, T[] values)
        {
            Assert.IsTrue(startIndex >= 0);
            Assert.IsTrue(values.Length > 0);
            return new RangeArray<T>(startIndex, values);
        }

        /// <summary>
        /// The range must span exactly values.Length integers, counted as UpperBound minus
        /// LowerBound, so a range from 2 to 5 takes 3 values placed from index 2.
        /// </summary>
        public static RangeArray<T> Create<T>(Range<int> range, T[] values)
        {
            Assert.IsTrue(values.Length > 0);
            Assert.IsTrue(values.Length == range.UpperBound - range.LowerBound);
            return new RangeArray<T>(range.LowerBound, values);
        }

        public static Range<T> Create<T>(T from, T to) where T : IComparable<T> => new(from: from, to: to);

        public static Range<TKey, TValue> Create<TKey, TValue>(TKey from, TKey to, TValue value) where TKey : IComparable<TKey> => new(from: from, to: to, value: value);

        /// <summary>
        /// Yields each keyed range unchanged but typed as Range&lt;TKey&gt;, which lets every keyed
        /// overload below reuse the Range&lt;T&gt; method of the same name; evaluation is lazy.
        /// </summary>
        public static IEnumerable<Range<TKey>> MakeCovariant<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges) where TKey : IComparable<TKey>
        {
            foreach (var range in ranges)
            {
                yield return range;
            }
        }

        /// <summary>
        /// Does the same re-typing for RangeArray&lt;T&gt;, exposing each one as its
        /// Range&lt;int&gt; of indices.
        /// </summary>
        static IEnumerable<Range<int>> MakeCovariant<T>(this IEnumerable<RangeArray<T>> ranges)
        {
            foreach (var range in ranges)
            {
                yield return range;
            }
        }

        // MARK: Contains time

        public static bool Contains<T>(this IEnumerable<Range<T>> ranges, T from, T to) where T : IComparable<T>
        {
            // Asserts that from is not after to before the query range is built.
            Assert.IsTrue(from.CompareTo(to) <= 0);
            return ranges.Contains(Create(from: from, to: to));
        }

        public static bool Contains<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, TKey from, TKey to) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Contains(from: from, to: to);
        }

        public static bool Contains<T>(this IEnumerable<RangeArray<T>> ranges, int from, int to)
        {
            return ranges.MakeCovariant().Contains(from: from, to: to);
        }

        /// <summary>
        /// True only when one merged span covers all of range. Overlapping inputs are sorted and
        /// contiguous ones joined first, so if 0–5 and 5–10 count as contiguous they become 0–10,
        /// and a query of 3–7 succeeds though neither piece holds it alone. No overlap, including
        /// empty input, gives false.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<Range<T>> ranges, Range<T> range) where T : IComparable<T>
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var match in ranges.Overlapped(range).Coalesce())
            {
                if (match.Contains(range))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool Contains<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, Range<TKey> range) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Contains(range);
        }

        public static bool Contains<T>(this IEnumerable<RangeArray<T>> ranges, Range<int> range)
        {
            return ranges.MakeCovariant().Contains(range);
        }

        /// <summary>
        /// A single item needs no merging, so this only asks whether any range contains it; empty
        /// input gives false.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<Range<T>> ranges, T item) where T : IComparable<T>
        {
            return ranges.Any(range => range.Contains(item));
        }

        public static bool Contains<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, TKey item) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Contains(item);
        }

        public static bool Contains<T>(this IEnumerable<RangeArray<T>> ranges, int item)
        {
            return ranges.MakeCovariant().Contains(item);
        }

        // MARK: Sort

        public static IEnumerable<Range<T>> Sort<T>(this IEnumerable<Range<T>> ranges) where T : IComparable<T>
        {
            // Copies into a new list and sorts it by the ranges' own comparison, so the caller's
            // sequence is left untouched and this step runs eagerly.
            var rangeList = new List<Range<T>>(ranges);
            rangeList.Sort();
            return rangeList;
        }

        public static IEnumerable<Range<TKey>> Sort<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Sort();
        }

        public static IEnumerable<Range<int>> Sort<T>(this IEnumerable<RangeArray<T>> ranges)
        {
            return ranges.MakeCovariant().Sort();
        }

        // MARK: Coalesce

        [ItemCanBeNull]
        public static IEnumerable<Range<T>> Coalesce<T>(this IEnumerable<Range<T>> ranges) where T : IComparable<T>
        {
            // Running merged span, which is null only before the first sorted range is seen, so
            // empty input yields nothing.
            Range<T> range = null;
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var r in ranges.Sort())
            {
                if (range == null)
                {
                    range = r;
                }
                else if (range.IsContiguousWith(r))
                {
                    // Grows the running span with Range's | operator while each next range is
                    // contiguous with it.
                    range |= r;
                }
                else
                {
                    // A gap ends the current span, so it is emitted and merging starts over from
                    // r.
                    yield return range;
                    range = r;
                }
            }

            // Emits the last span, which the loop never yields.
            if (range != null)
            {
                yield return range;
            }
        }

        public static IEnumerable<Range<TKey>> Coalesce<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Coalesce();
        }

        public static IEnumerable<Range<int>> Coalesce<T>(this IEnumerable<RangeArray<T>> ranges)
        {
            return ranges.MakeCovariant().Coalesce();
        }

        // MARK: Overlapped

        public static IEnumerable<Range<T>> Overlapped<T>(this IEnumerable<Range<T>> ranges, Range<T> range) where T : IComparable<T>
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var current in ranges)
            {
                // Lazy filter in input order that keeps the ranges for which Overlaps holds; the
                // source is read again on each enumeration.
                if (current.Overlaps(range))
                {
                    yield return current;
                }
            }
        }

        public static IEnumerable<Range<TKey>> Overlapped<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, Range<TKey> range) where TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Overlapped(range);
        }

        public static IEnumerable<Range<int>> Overlapped<T>(this IEnumerable<RangeArray<T>> ranges, Range<int> range)
        {
            return ranges.MakeCovariant().Overlapped(range);
        }

        // MARK: Find

        public static IEnumerable<Range<T>> Find<T>(this IEnumerable<Range<T>> ranges, Func<Range<T>, bool> predicate) where T : IComparable<T>
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var current in ranges)
            {
                // Lazy filter by predicate, in input order.
                if (predicate(arg: current))
                {
                    yield return current;
                }
            }
        }

        public static IEnumerable<Range<TKey>> Find<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, Func<Range<TKey>, bool> predicate) where
            TKey : IComparable<TKey>
        {
            return ranges.MakeCovariant().Find(predicate);
        }

        public static IEnumerable<Range<int>> Find<T>(this IEnumerable<RangeArray<T>> ranges, Func<Range<int>, bool> predicate)
        {
            return ranges.MakeCovariant().Find(predicate);
        }

        [ItemCanBeNull]
        public static Range<T> FindFirst<T>(this IEnumerable<Range<T>> ranges, Func<Range<T>, bool> predicate) where T : IComparable<T>
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var range in ranges.Find(predicate))
            {
                // Returns the first predicate match and stops enumerating there; gives null when
                // nothing matches.
                return range;
            }

            return null;
        }

        [ItemCanBeNull]
        public static Range<TKey, TValue> FindFirst<TKey, TValue>(this IEnumerable<Range<TKey, TValue>> ranges, Func<Range<TKey>, bool> predicate)
            where TKey : IComparable<TKey>
        {
            // Casts the match back to the keyed type with as, which gives null when nothing
            // matches.
            return ranges.MakeCovariant().FindFirst(predicate) as Range<TKey, TValue>;
        }

        [ItemCanBeNull]
        public static RangeArray<T> FindFirst<T>(this IEnumerable<RangeArray<T>> ranges, Func<Range<int>, bool> predicate)
        {
            // Does the same for RangeArray<T>, returning the array whose index range matched
            // first, or null.
            return ranges.MakeCovariant().FindFirst(predicate) as RangeArray<T>;
        }
    }
}
