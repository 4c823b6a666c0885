using System;

namespace General.PlayHistory
{
    /// <summary>
    /// Which movement milestones a total has reached, on the 1-2-5 ladder: 1, 2, 5, 10, 20, 50, 100
    /// and on. The first milestone is the least rung not below three months of the monthly target.
    /// </summary>
    public static class MovementMilestone
    {
        /// <summary>
        /// How many months of the monthly target the first milestone lies at.
        /// </summary>
        public const int MonthsBeforeTheFirst = 3;

        /// <summary>
        /// The largest rung the amount clears, or zero when it clears none or there is no target.
        /// </summary>
        public static double Reached(double amount, double monthlyTarget)
        {
            // With no target there is no ladder at all, so any amount reaches nothing.
            if (amount <= 0 || monthlyTarget <= 0) return 0;

            double first = First(monthlyTarget);
            // An amount below the first rung reaches nothing, even if it is above smaller 1-2-5
            // values.
            if (first <= 0 || amount < first) return 0;

            while (true)
            {
                // Example: a target of 40 gives a first rung of 200 (3 × 40 = 120, rounded up the
                // ladder); an amount of 1,300 climbs 200, 500, 1000 and stops because 2000 is more
                // than it.
                double next = Next(first);
                if (next > amount) return first;
                first = next;
            }
        }

        /// <summary>
        /// The first rung the ladder starts at for a monthly target.
        /// </summary>
        public static double First(double monthlyTarget)
        {
            if (monthlyTarget <= 0) return 0;

            // Example: a monthly target of 70 gives 210, so the first rung is 500.
            return AtOrAbove(monthlyTarget * MonthsBeforeTheFirst);
        }

        /// <summary>
        /// One, two or five times a power of ten, the least of them not below the value.
        /// </summary>
        private static double AtOrAbove(double value)
        {
            if (value <= 0) return 0;

            // For 210 the magnitude is 100, so the steps tried are 100, 200 and then 500.
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(value)));
            foreach (double step in Steps)
            {
                double setting = step * magnitude;
                if (setting >= value) return setting;
            }

            // past five times a power lies the next power of ten
            return magnitude * 10;
        }

        /// <summary>
        /// The rung after one of the ladder's. 1.5 and 3.5 sit between the mantissas, so a rounding
        /// error in a rung cannot tip it onto the wrong step.
        /// </summary>
        private static double Next(double rung)
        {
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rung)));
            double ratio = rung / magnitude;
            if (ratio < 1.5) return 2 * magnitude;
            if (ratio < 3.5) return 5 * magnitude;
            return 10 * magnitude;
        }

        /// <summary>The mantissas the ladder is built of.</summary>
        private static readonly double[] Steps = { 1, 2, 5 };
    }
}
