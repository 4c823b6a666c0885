using System;
using System.Linq;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// How long ago a player last played an exercise, as a figure: today, yesterday, a number of days, a number of weeks, a number of months, or a
	/// number of years.
	///
	/// Every surface that quotes "last played N days ago" draws the <em>same</em> N, because the boundaries below live here once. It has no
	/// dependency on the activity data, so it is testable with nothing but a date.
	/// </summary>
	public readonly struct LastPlayedFigure
	{
		private const string TermRoot = "HomeScreen/ActivityStage/LastPlayed/";

		public const int DaysInWeek = 7;
		public const int DaysBeforeMonths = DaysInWeek * 4;
		public const double DaysInYear = 365.0;

		/// <summary>The mean month - 365.25 days over twelve rather than 30.</summary>
		public const double DaysInMonth = 30.44;

		/// <summary>The term for the figure ("2 weeks ago", "Today") - never empty, because "never played" is a figure too.</summary>
		public string Term { get; }
		public object[] Args { get; }

		private LastPlayedFigure(string term, object[] args)
		{
			Term = term;
			Args = args;
		}

		/// <param name="lastPlayed">Null reads as <see cref="Term"/> = <c>Never</c>.</param>
		public static LastPlayedFigure For(DateTime? lastPlayed, DateTime today)
		{
			if (lastPlayed == null)
			{
				return new LastPlayedFigure(TermRoot + "Never", Array.Empty<object>());
			}

			DateTime played = lastPlayed.Value.Date;

			// Only calendar days are compared: 23:59 yesterday against 00:01 today is one day.
			int days = (today.Date - played).Days;
			if (days <= 0)
			{
				// A future date can only come of a wrong clock; today is the reading with something to say.
				return new LastPlayedFigure(TermRoot + "Today", Array.Empty<object>());
			}
			if (days == 1)
			{
				return new LastPlayedFigure(TermRoot + "Yesterday", Array.Empty<object>());
			}
			if (days < DaysInWeek)
			{
				return new LastPlayedFigure(TermRoot + "DaysAgo", new object[] {days});
			}
			// Weeks cover 7 to 27 days and are rounded down, so 13 days reads as 1 week and 27
			// days as 3 weeks.
			if (days < DaysBeforeMonths)
			{
				int weeks = days / DaysInWeek;
				return weeks == 1
					? new LastPlayedFigure(TermRoot + "WeekAgo", Array.Empty<object>())
					: new LastPlayedFigure(TermRoot + "WeeksAgo", new object[] {weeks});
			}

			// The year check comes before months, so 365 days or more never reads as twelve
			// months.
			int years = (int) (days / DaysInYear);
			if (years >= 1)
			{
				return years == 1
					? new LastPlayedFigure(TermRoot + "YearAgo", Array.Empty<object>())
					: new LastPlayedFigure(TermRoot + "YearsAgo", new object[] {years});
			}

			// Months, below a year. The floor of one keeps 28 to 30 days reading as a month rather than as none.
			int months = Math.Max(1, (int) (days / DaysInMonth));
			return months == 1
				? new LastPlayedFigure(TermRoot + "MonthAgo", Array.Empty<object>())
				: new LastPlayedFigure(TermRoot + "MonthsAgo", new object[] {months});
		}

		/// <summary>
		/// The same figure for a grouped list's header, except that a year or more collapses to a figure of its own - "more than a year" - rather
		/// than naming a specific number of years.
		/// </summary>
		public static LastPlayedFigure ForGroup(DateTime played, DateTime today)
		{
			LastPlayedFigure figure = For(played, today);
			// This goes by term, so both the singular and plural year figures collapse into one
			// header.
			return figure.Term == TermRoot + "YearAgo" || figure.Term == TermRoot + "YearsAgo"
				? new LastPlayedFigure(TermRoot + "MoreThanAYear", Array.Empty<object>())
				: figure;
		}

		/// <summary>
		/// Whether two figures read the same way: the same term and the same arguments.
		/// </summary>
		public bool SameAs(LastPlayedFigure other)
		{
			// Arguments are compared item by item with Equals, so two boxed ints of equal value
			// match.
			return Term == other.Term && (Args ?? Array.Empty<object>()).SequenceEqual(other.Args ?? Array.Empty<object>());
		}
	}
}
