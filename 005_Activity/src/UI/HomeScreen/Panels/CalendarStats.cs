using System;
using General.PlayHistory;
using I2.Loc;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// What a <see cref="CalendarStatKind"/>-tagged <see cref="CalendarStatView"/> draws, as facts rather than objects, so that "how many figures does
	/// this range carry" is an ordinary count and not a question asked of a prefab.
	/// </summary>
	public static class CalendarStats
	{
		private const string TermRoot = "HomeScreen/ActivityStage/Calendar/";

		private const string MinutesUnit = "HomeScreen/ActivityStage/Unit/Minutes";
		private const string HoursUnit = "HomeScreen/ActivityStage/Unit/Hours";

		/// <summary>
		/// The unit the second figure of a <see cref="CalendarStatKind.TotalTime"/> - the minutes beside the hours - is spoken in. The minute inside
		/// an hour is always a <strong>short</strong> minute.
		/// </summary>
		public const string SecondUnitTerm = MinutesShortUnit;
		private const string MinutesShortUnit = "HomeScreen/ActivityStage/Unit/MinutesShort";

		/// <summary>
		/// Whether the range has something to say about the figure at all.
		/// </summary>
		public static bool HasValue(CalendarStatKind kind, CalendarFigures figures)
		{
			// Zero counts as having nothing to say. Every stat kind must be handled in each switch
			// here, or it throws at draw time.
			return kind switch
			{
				CalendarStatKind.ActiveDays => figures.ActiveDays > 0,
				CalendarStatKind.TotalTime => figures.TotalMinutes > 0,
				CalendarStatKind.TypicalSession => figures.TypicalDayMinutes > 0,
				CalendarStatKind.BestSpan => figures.BestSpanDays > 0,
				_ => throw Unhandled(kind),
			};
		}

		/// <summary>
		/// The term for the figure's label. The best-span label depends on the range it is looking at - the best month of a year, the best week
		/// otherwise - and on nothing else does the range change what a figure means.
		/// </summary>
		public static string LabelTerm(CalendarStatKind kind, CalendarRange range)
		{
			return kind switch
			{
				CalendarStatKind.ActiveDays => TermRoot + "Stat/ActiveDays",
				CalendarStatKind.TotalTime => TermRoot + "Stat/TotalTime",
				CalendarStatKind.TypicalSession => TermRoot + "Stat/TypicalSession",
				CalendarStatKind.BestSpan => range == CalendarRange.Year
					? TermRoot + "Stat/BestMonth"
					: TermRoot + "Stat/BestWeek",
				_ => throw Unhandled(kind),
			};
		}

		/// <summary>
		/// The figure's main value, as digits. Nothing here needs a sentence - every one sits under a label that already says what it counts.
		/// </summary>
		public static string Value(CalendarStatKind kind, CalendarFigures figures, System.Globalization.CultureInfo culture)
		{
			switch (kind)
			{
				case CalendarStatKind.ActiveDays:
					return figures.ActiveDays.ToString(culture);
				case CalendarStatKind.TotalTime:
					// The hours part when there are any; under an hour the minutes are the main value instead.
					DurationFigure split = DurationFigure.Split(figures.TotalMinutes);
					// 90 minutes splits into 1 hour and 30 minutes, so the main value is "1"; 45
					// minutes has no hours, so it is "45". The unit in UnitTerm makes the same
					// hours-or-minutes choice and has to stay in step with this.
					return (split.Hours > 0 ? split.Hours : split.Minutes).ToString(culture);
				case CalendarStatKind.TypicalSession:
					return figures.TypicalDayMinutes.ToString(culture);
				case CalendarStatKind.BestSpan:
					return figures.BestSpanDays.ToString(culture);
				default:
					throw Unhandled(kind);
			}
		}

		/// <summary>
		/// The unit the main value is spoken in, or <c>null</c> when the value stands on its own.
		/// </summary>
		public static string UnitTerm(CalendarStatKind kind, CalendarFigures figures)
		{
			switch (kind)
			{
				case CalendarStatKind.TypicalSession:
					return MinutesUnit;
				case CalendarStatKind.TotalTime:
					// The unit is chosen by the same test as the main value in Value: "Hours" when
					// the split has any hours, "Minutes" otherwise.
					return DurationFigure.Split(figures.TotalMinutes).Hours > 0 ? HoursUnit : MinutesUnit;
				case CalendarStatKind.BestSpan:
					return TermRoot + "Unit/Days";
				case CalendarStatKind.ActiveDays:
					return null;
				default:
					throw Unhandled(kind);
			}
		}

		/// <summary>
		/// The second figure beside the main one: "1 hours" is not a figure anybody says, but "1 hours and 27 minutes" is. Only the total is ever
		/// given one, and only when there IS a leftover: a round "2 hours" or "45 minutes" stays one figure.
		/// </summary>
		public static string SecondValue(CalendarStatKind kind, CalendarFigures figures, System.Globalization.CultureInfo culture)
		{
			if (kind != CalendarStatKind.TotalTime)
			{
				return null;
			}

			DurationFigure split = DurationFigure.Split(figures.TotalMinutes);
			// 87 minutes gives "27" next to the main "1"; 120 minutes and 45 minutes each give
			// null, so only one figure is drawn.
			return split.Hours > 0 && split.Minutes > 0 ? split.Minutes.ToString(culture) : null;
		}

		private static ArgumentOutOfRangeException Unhandled(CalendarStatKind kind)
		{
			return new ArgumentOutOfRangeException(nameof(kind), kind, "No calendar stat is defined for this kind.");
		}

		/// <summary>
		/// A resolved piece of text; empty when there is no term to resolve.
		/// </summary>
		public static string Translate(string term)
		{
			// Null and empty terms both resolve to empty text and never reach the localization
			// lookup, so a figure with no unit draws nothing.
			return string.IsNullOrEmpty(term) ? string.Empty : LocalizationManager.GetTranslation(term, true);
		}
	}
}
