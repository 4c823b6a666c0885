using System;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// How a single duration is spoken: hours and minutes, or minutes alone when there are fewer than an hour of them - so a duration never reads
	/// as "0 hours 12 minutes".
	/// </summary>
	/// <remarks>
	/// <see cref="Minutes"/>/<see cref="Hours"/> are carried beside the display term rather than replacing it: the calendar's statistics row
	/// presents the two figures as separate fields rather than as one pre-composed phrase.
	/// </remarks>
	public readonly struct DurationFigure
	{
		/// <summary>
		/// The default root of this figure's display terms.
		/// </summary>
		public const string TermRoot = "HomeScreen/ActivityStage/Duration/";

		private const int MinutesInHour = 60;

		/// <summary>The term for the figure; empty when there is nothing to say, because nothing is drawn for a zero duration rather than
		/// "0 minutes".</summary>
		public string Term { get; }
		public object[] Args { get; }

		/// <summary>The hours and minutes the figure is made of, as numbers, for a caller that lays them out itself rather than taking a
		/// term's rendering.</summary>
		public int Hours { get; }
		public int Minutes { get; }

		private DurationFigure(string term, object[] args, int hours = 0, int minutes = 0)
		{
			Term = term;
			Args = args;
			Hours = hours;
			Minutes = minutes;
		}

		/// <summary>A figure for a duration of nothing at all - <see cref="Term"/> is null, and the row this figure fills draws nothing for it rather
		/// than "0 minutes".</summary>
		public static DurationFigure None => new DurationFigure(null, Array.Empty<object>(), hours: 0, minutes: 0);

		public bool HasValue => !string.IsNullOrEmpty(Term);

		/// <param name="totalMinutes">The duration, in whole minutes.</param>
		public static DurationFigure Of(int totalMinutes)
		{
			return Of(totalMinutes, TermRoot);
		}

		/// <summary>
		/// The same figure under the default root, for a caller that wants the numbers apart. Under an hour there are no hours: <em>"12 min"</em>
		/// rather than <em>"0 h 12 min"</em>.
		/// </summary>
		public static DurationFigure Split(int totalMinutes)
		{
			// Split uses the same rules as Of with the default root. Callers read only Hours and
			// Minutes from it.
			return Of(totalMinutes, TermRoot);
		}

		/// <param name="termRoot">The display term root - the grammar decision is the same for every root.</param>
		public static DurationFigure Of(int totalMinutes, string termRoot)
		{
			// Zero or negative minutes give None, with Hours and Minutes both 0 and no term.
			if (totalMinutes <= 0)
			{
				return None;
			}

			// 135 minutes gives 2 hours and 15 minutes; 120 gives "Hours" with only 2 as its
			// argument; 59 gives "Minutes" with 59.
			int hours = totalMinutes / MinutesInHour;
			int minutes = totalMinutes % MinutesInHour;

			if (hours == 0)
			{
				return new DurationFigure(termRoot + "Minutes", new object[] {minutes}, hours: 0, minutes: minutes);
			}
			if (minutes == 0)
			{
				return new DurationFigure(termRoot + "Hours", new object[] {hours}, hours: hours, minutes: 0);
			}

			return new DurationFigure(termRoot + "HoursMinutes", new object[] {hours, minutes}, hours: hours, minutes: minutes);
		}
	}
}
