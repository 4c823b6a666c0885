/*
 * Decides which bars on the stats graph get a name under them, and what that name says. Each range
 * starts from a natural stride: 7 for a month, 2 for a year and 1 for all time. The stride doubles
 * until no more than six labels fit. Bucket 0 is always named, and the text is the day,
 * abbreviated month or year of the bucket's start.
 */
using System;
using System.Globalization;

namespace UI.HomeScreen.Panels
{
    public static class StatsBarLabels
    {
        public const int MaxLabels = 6;

        public static int StrideFor(BadgeStatRange range, int buckets)
        {
            int stride = NaturalStride(range);

            // A 31-day month with stride 7 gives 5 labels and stays at 7. Fourteen years at stride
            // 1 give 14, which doubles to 2 for 7 labels, then to 4 for 4 labels.
            while (CountFor(buckets, stride) > MaxLabels)
            {
                stride *= 2;
            }

            return stride;
        }

        public static bool IsLabelled(BadgeStatRange range, int buckets, int bucket)
        {
            // An index outside 0 to buckets - 1 is never labelled.
            return bucket >= 0 && bucket < buckets && IsLabelledAt(bucket, StrideFor(range, buckets));
        }

        public static bool IsLabelledAt(int bucket, int stride)
        {
            return stride > 0 && bucket >= 0 && bucket % stride == 0;
        }

        public static int CountFor(BadgeStatRange range, int buckets)
        {
            return CountFor(buckets, StrideFor(range, buckets));
        }

        public static string TextFor(BadgeStatRange range, System.DateTime bucketStart, System.Globalization.CultureInfo culture)
        {
            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.InvariantCulture;
            }

            switch (range)
            {
                case BadgeStatRange.Month:
                    return bucketStart.Day.ToString(culture);

                case BadgeStatRange.Year:
                    // Month numbers start at 1 and the array at 0, hence the minus one. The
                    // culture's own abbreviations are used here.
                    return culture.DateTimeFormat.AbbreviatedMonthNames[bucketStart.Month - 1];

                case BadgeStatRange.AllTime:
                    return bucketStart.Year.ToString(culture);
            }

            // A range not handled above throws rather than returning an empty label.
            throw new ArgumentOutOfRangeException("range", range, null);
        }

        private static int NaturalStride(BadgeStatRange range)
        {
            switch (range)
            {
                case BadgeStatRange.Month:
                    return 7;

                case BadgeStatRange.Year:
                    return 2;

                case BadgeStatRange.AllTime:
                    return 1;
            }

            throw new ArgumentOutOfRangeException("range", range, null);
        }

        private static int CountFor(int buckets, int stride)
        {
            // Labels fall on 0, stride, 2 × stride and so on, up to buckets - 1. So 31 buckets at
            // stride 7 give 0, 7, 14, 21 and 28, which is 5. No buckets gives 0.
            return buckets <= 0 ? 0 : (buckets - 1) / stride + 1;
        }
    }
}
