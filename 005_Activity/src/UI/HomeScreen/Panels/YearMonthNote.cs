using System;
using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// The small sentence beneath a square in a year's grid - the days a month was played in, or why it has none - picked from the facts rather
	/// than from a view's own judgement.
	/// </summary>
	public readonly struct YearMonthNote
	{
		private const string TermRoot = "HomeScreen/ActivityStage/Calendar/Year/";

		public string Term { get; }
		public object[] Args { get; }

		private YearMonthNote(string term, object[] args)
		{
			Term = term;
			Args = args;
		}

		public static YearMonthNote For(YearMonth month)
		{
			switch (month.Standing)
			{
				case MonthStanding.Played:
					// Only exactly one day takes the singular term, which has no argument. Every
					// other count, zero included, goes to the plural term with the count as its
					// one argument.
					return month.ActiveDays == 1
						? new YearMonthNote(TermRoot + "DaysActiveOne", Array.Empty<object>())
						: new YearMonthNote(TermRoot + "DaysActiveMany", new object[]{month.ActiveDays});

				case MonthStanding.NoActivity:
					return new YearMonthNote(TermRoot + "NoActivity", Array.Empty<object>());

				case MonthStanding.BeforeStart:
					return new YearMonthNote(TermRoot + "BeforeStart", Array.Empty<object>());

				case MonthStanding.ToCome:
					return new YearMonthNote(TermRoot + "ToCome", Array.Empty<object>());

				// A standing added without a note here throws while the year grid is being drawn.
				default:
					throw new ArgumentOutOfRangeException(nameof(month), month.Standing,
						"No year month note is defined for this standing.");
			}
		}
	}
}
