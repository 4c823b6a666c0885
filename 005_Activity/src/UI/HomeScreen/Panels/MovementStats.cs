using System;
using System.Collections.Generic;
using System.Globalization;
using General.Extensions;
using General.PlayHistory;
using Metrics;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Which span a Movement panel is showing - today, this week, this month, this year, or since
    /// ever.
    /// </summary>
    /// <remarks>
    /// Ordered shortest to longest, which is the order <see cref="MovementStats.Spans"/> keeps.
    /// </remarks>
    public enum MovementStatKind
    {
        Today,
        Week,
        Month,
        Year,
        Global,
    }

    /// <summary>
    /// A movement amount rounded for display - whole below ten thousand, otherwise scaled to
    /// thousands or millions with one decimal place and the I2 key of its scale.
    /// </summary>
    public readonly struct MovementFigure
    {
        public const int ThousandsFrom = 10000;
        public const int MillionsFrom = 1000000;
        public const string ScaleRoot = "HomeScreen/BadgeStage/Movement/";

        const string WholeFormat = "#,0";
        const string ScaledFormat = "0.#";
        const int Places = 1;

        public double Value { get; }

        /// <summary>The I2 key of the scale's suffix, or <c>null</c> for a whole number.</summary>
        public string ScaleTerm { get; }

        /// <summary>Whether there is anything to show - nothing below or at zero is.</summary>
        public bool HasValue { get; }

        MovementFigure(double value, string scaleTerm, bool hasValue)
        {
            Value = value;
            ScaleTerm = scaleTerm;
            HasValue = hasValue;
        }

        public static MovementFigure Of(double amount)
        {
            if (double.IsNaN(amount) || amount <= 0)
                return new MovementFigure(0, null, false);

            double whole = Math.Round(amount, MidpointRounding.AwayFromZero);
            // The threshold is checked on the rounded value, so 9999.6 rounds to 10000 and goes on
            // to be scaled.
            if (whole < ThousandsFrom)
                return new MovementFigure(whole, null, true);

            // Checked on the raw amount; amounts from one million up are always shown in millions.
            if (amount >= MillionsFrom)
                return Scaled(amount, MillionsFrom, ScaleRoot + "Millions");

            // A thousands figure that rounds up to a thousand is written in millions instead.
            MovementFigure thousands = Scaled(amount, 1000, ScaleRoot + "Thousands");
            // 999,960 would be 1000.0 thousands; it is written as 1.0 millions instead, shown as
            // "1" by the 0.# format.
            if (thousands.Value >= 1000)
                return Scaled(amount, MillionsFrom, ScaleRoot + "Millions");

            return thousands;
        }

        public string Format(CultureInfo culture)
        {
            string format = string.IsNullOrEmpty(ScaleTerm) ? WholeFormat : ScaledFormat;
            // A null culture falls back to the invariant one, so grouping then uses a comma.
            return Value.ToString(format, culture ?? CultureInfo.InvariantCulture);
        }

        static MovementFigure Scaled(double amount, int by, string term) =>
            new MovementFigure(Math.Round(amount / by, Places, MidpointRounding.AwayFromZero), term, true);
    }

    /// <summary>
    /// The keys and pure classification behind <c>MovementStatsView</c> - the parts that decide
    /// what a movement panel says, kept free of Unity so the decisions can be read on their own.
    /// </summary>
    public static class MovementStats
    {
        public const string TermRoot = "HomeScreen/BadgeStage/Movement/";

        /// <summary>What is written for an amount there is nothing of.</summary>
        public const string AbsenceMark = "-";

        /// <summary>The I2 key each span's heading is told under.</summary>
        public static string LabelTerm(MovementStatKind kind) => kind switch
        {
            MovementStatKind.Today => TermRoot + "Today",
            MovementStatKind.Week => TermRoot + "Week",
            MovementStatKind.Month => TermRoot + "Month",
            MovementStatKind.Year => TermRoot + "Year",
            MovementStatKind.Global => TermRoot + "Global",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };

        /// <summary>The spans, shortest horizon first - one toggle each, in this order.</summary>
        public static readonly MovementStatKind[] Spans =
        {
            MovementStatKind.Today, MovementStatKind.Week, MovementStatKind.Month,
            MovementStatKind.Year, MovementStatKind.Global,
        };
        
        /// <summary>
        /// The shortest span any of <paramref name="totals"/> has anything in.
        /// </summary>
        /// <remarks>
        /// Falls back to <see cref="MovementStatKind.Today"/> with <paramref name="totals"/>
        /// empty or <c>null</c> - nothing played at all yet.
        /// </remarks>
        public static MovementStatKind ShortestWithSomethingIn(IEnumerable<MovementTotal> totals)
        {
            if (totals == null)
                return MovementStatKind.Today;

            // The totals are copied into a list once when they are not one already, since they are
            // walked once per span.
            IReadOnlyList<MovementTotal> amounts = totals as IReadOnlyList<MovementTotal>
                ?? new List<MovementTotal>(totals);

            // Spans is ordered shortest horizon first - so the first one anything is in is the
            // shortest.
            foreach (MovementStatKind span in Spans)
            {
                foreach (MovementTotal total in amounts)
                {
                    // Only more than zero counts; a total of zero or below leaves the span empty.
                    if (Amount(span, total) > 0)
                        return span;
                }
            }

            return MovementStatKind.Today;
        }

        /// <summary>
        /// The badge range a span's badges are judged over.
        /// </summary>
        public static BadgeStatRange RangeFor(MovementStatKind kind) => kind switch
        {
            MovementStatKind.Year => BadgeStatRange.Year,
            MovementStatKind.Global => BadgeStatRange.AllTime,
            MovementStatKind.Today or MovementStatKind.Week or MovementStatKind.Month => BadgeStatRange.Month,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };

        /// <summary>
        /// The requested movement total shown by the metrics menu
        /// </summary>
        public static double Amount(MovementStatKind kind, MovementTotal total) => kind switch
        {
            MovementStatKind.Today => total.Today,
            MovementStatKind.Week => total.Week,
            MovementStatKind.Month => total.Month,
            MovementStatKind.Year => total.Year,
            MovementStatKind.Global => total.Lifetime,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };

        /// <summary>
        /// The name of <paramref name="unit"/>, as an I2 key, appended to a movement's name
        /// (<see cref="Title"/>) - or <c>null</c> for a unit there is no name for. Only distances
        /// have one.
        /// </summary>
        public static string UnitTerm(MetricUnit unit) => unit switch
        {
            MetricUnit.Meters => TermRoot + "Feet",
            _ => null
        };

        /// <summary>
        /// A stored amount, converted to the unit it is shown in
        /// (<see cref="MetricTools.ToDisplayUnits"/>) and written out (<see cref="Written"/>).
        /// </summary>
        public static string Text(double stored, MetricUnit unit, CultureInfo culture)
            => Written(MetricTools.ToDisplayUnits((float)stored, unit), culture);

        /// <summary>
        /// A stored amount, converted to the unit it is shown in and written out with the unit's
        /// English name, for the assistant to read.
        /// </summary>
        public static string TextForAssistant(double stored, MetricUnit unit, CultureInfo culture)
            => WrittenForAssistant(MetricTools.ToDisplayUnits((float)stored, unit), unit, culture);

        /// <summary>
        /// An amount written out with its unit's English name, singular for exactly one - nothing
        /// is written as "0" rather than <see cref="AbsenceMark"/>.
        /// </summary>
        public static string WrittenForAssistant(double amount, MetricUnit unit, CultureInfo culture)
        {
            // Amounts at or below zero are written as "0" rather than the absence mark, so the
            // spoken text always has a number.
            string number = amount <= 0 ? "0" : Written(amount, culture);
            // Compared against the written text, so 1.2 rounded to "1" also reads as singular.
            bool one = number == "1";
            switch (unit)
            {
                case MetricUnit.Meters:
                    return number + (one ? " foot" : " feet");
                case MetricUnit.Time:
                    return number + (one ? " minute" : " minutes");
                default:
                    return number;
            }
        }

        /// <summary>
        /// An amount as the panel writes it (<see cref="MovementFigure"/>), with its scale's suffix,
        /// or <see cref="AbsenceMark"/> when there is nothing of it.
        /// </summary>
        public static string Written(double amount, CultureInfo culture)
        {
            MovementFigure figure = MovementFigure.Of(amount);
            if (!figure.HasValue)
                return AbsenceMark;

            string number = figure.Format(culture);
            if (!string.IsNullOrEmpty(figure.ScaleTerm))
                return number + figure.ScaleTerm.GetLocalizedText();

            return number;
        }

        /// <summary>
        /// Returns a human readable string given a movement type. 
        /// </summary>
        /// <remarks>
        /// Where the UnitTerm accessor returns the correct translated unit belonging to said movement.
        /// </remarks>
        public static string Title(string nameTerm, MetricUnit unit)
        {
            string name = nameTerm.GetLocalizedText();
            string unitTerm = UnitTerm(unit);
            if (string.IsNullOrEmpty(unitTerm))
                return name;

            // The translated unit is formatted into the NameWithUnit sentence; a missing
            // translation falls back to its key.
            return PanelStoryText.Format(TermRoot + "NameWithUnit", new object[] { name, unitTerm.GetLocalizedText() });
        }
    }
}
