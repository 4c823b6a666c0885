/*
 * Picks a rounded top for a bar graph's scale: the smallest 1, 2 or 5 times a power of ten that
 * reaches the largest value, never below 10. The mid mark is half the top, rounded up. FractionOf
 * then maps any value onto that scale as a share of the plot height.
 */
using System;

namespace UI.HomeScreen.Panels
{
    public readonly struct StatsBarAxis
    {
        public const double Floor = 10d;

        private static readonly double[] Steps = { 1d, 2d, 5d };

        public double Top { get; }
        public double Mid { get; }
        public bool HasValues { get; }

        private StatsBarAxis(double top, double mid, bool hasValues)
        {
            Top = top;
            Mid = mid;
            HasValues = hasValues;
        }

        public static StatsBarAxis For(double max)
        {
            // NaN, zero or negative gives HasValues false, which the graph reads as nothing to
            // draw.
            if (double.IsNaN(max) || max <= 0d)
            {
                return new StatsBarAxis(0d, 0d, false);
            }

            double top = TopFor(max);

            // Rounding up keeps the mid mark a whole number, so a top of 20 gives a mid of 10.
            return new StatsBarAxis(top, Math.Ceiling(top / 2d), true);
        }

        public double FractionOf(double value)
        {
            if (!HasValues || double.IsNaN(value) || value <= 0d)
            {
                return 0d;
            }

            // Values at or above the top map to exactly 1, so bars never overflow the plot.
            return value >= Top ? 1d : value / Top;
        }

        /// <summary>
        /// For 37, the exponent is 1, so 10 and 20 fall short and 50 is the top. For 3, the top is
        /// 5, raised to the floor of 10. For 700, the next power is reached and the top is 1000.
        /// </summary>
        private static double TopFor(double max)
        {
            int exponent = (int)Math.Floor(Math.Log10(max));

            for (int power = exponent; power <= exponent + 1; power++)
            {
                double scale = Math.Pow(Floor, power);

                foreach (double step in Steps)
                {
                    double candidate = step * scale;

                    if (candidate >= max)
                    {
                        return Math.Max(candidate, Floor);
                    }
                }
            }

            return Math.Max(max, Floor);
        }
    }
}
