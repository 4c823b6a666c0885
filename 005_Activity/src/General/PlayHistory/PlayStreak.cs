namespace General.PlayHistory
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The length of the run of days ending today, valid as of <see cref="AsOf"/>.
	/// </summary>
	public readonly struct PlayStreak
	{
		/// <summary>
		/// Consecutive play, as of now. 0 when nothing was played today or yesterday.
		/// With <see cref="StreakUnit.Weeks"/>, this is consecutive weeks played (<see cref="WeeksAsOf"/>).
		/// </summary>
		public int Running { get; }

		/// <summary>
		/// The most consecutive play recorded. Always at least <see cref="Running"/>.
		/// </summary>
		public int Best { get; }

		/// <summary>What the run was counted in. Days for <see cref="AsOf"/>, weeks for <see cref="WeeksAsOf"/>.</summary>
		public StreakUnit Unit { get; }

		/// <summary>True when the current run is the best run the member has ever logged.</summary>
		public bool IsRecord => Running > 0 && Running >= Best;

		/// <summary>
		/// The current run against its own best.
		/// </summary>
		public PlayStreak(int running, int best, StreakUnit unit = StreakUnit.Days)
		{
			Running = running;
			Best = best;
			Unit = unit;
		}

		/// <summary>
		/// The current run as of now, and the member's best ever.
		/// </summary>
		public static PlayStreak Current(PlayDays days) => AsOf(General.TimeProvider.LocalNow, days);

		/// <summary>
		/// <see cref="Current(PlayDays)"/> at a given moment; the spine of the logic, pure.
		/// </summary>
		public static PlayStreak AsOf(DateTime localNow, PlayDays days)
		{
			if (days == null)
				return new PlayStreak(0, 0);

			DateTime today = localNow.Date;
			// Days are compared by calendar date only, so any time of day today counts as today.
			int running = RunEndingAt(today, days);
			// The best is floored at the running count, so Best is never below Running.
			return new PlayStreak(running, Math.Max(running, LongestRun(today, days)));
		}

		/// <summary>
		/// The current run in weeks, as of now, and the member's best ever.
		/// </summary>
		public static PlayStreak WeeksAsOf(DateTime localNow, PlayDays days)
		{
			if (days == null)
				return new PlayStreak(0, 0, StreakUnit.Weeks);

			DateTime today = localNow.Date;
			HashSet<DateTime> weeks = WeeksPlayed(today, days);
			// Weeks are keyed by their start date from WeekStartFor, so today's week and each
			// played date must map through the same function to match.
			int running = WeekRunEndingAt(WeekActivity.WeekStartFor(today), weeks);
			return new PlayStreak(running, Math.Max(running, LongestWeekRun(weeks)), StreakUnit.Weeks);
		}

		/// <summary>The Monday of every week with play that has already happened, today included.</summary>
		/// <remarks>A session uploaded with a future start time is skipped, so a clock set ahead cannot mint a week early.</remarks>
		private static HashSet<DateTime> WeeksPlayed(DateTime today, PlayDays days)
		{
			var weeks = new HashSet<DateTime>();
			foreach (DateTime date in days.PlayedDates)
			{
				// Future dates are skipped rather than ending the loop, so this holds whatever
				// order PlayedDates comes in.
				if (date > today)
					continue;

				weeks.Add(WeekActivity.WeekStartFor(date));
			}
			return weeks;
		}

		/// <summary>The run of play weeks ending at the current week; a run still going this week stands until next Monday.</summary>
		private static int WeekRunEndingAt(DateTime thisWeek, HashSet<DateTime> weeks)
		{
			// If this week has no play yet, the run is counted back from last week, so it is not
			// lost before the week is over.
			DateTime start = weeks.Contains(thisWeek) ? thisWeek : thisWeek.AddDays(-7);

			int run = 0;
			while (weeks.Contains(start))
			{
				run++;
				start = start.AddDays(-7);
			}

			return run;
		}

		private static int LongestWeekRun(HashSet<DateTime> weeks)
		{
			int best = 0;
			foreach (DateTime week in weeks)
			{
				// Only a week with no played week before it starts a run, so each run is walked
				// once from its first week. For example, weeks A, A+7 and A+14 give 3.
				if (weeks.Contains(week.AddDays(-7)))
					continue;

				int length = 0;
				for (DateTime start = week; weeks.Contains(start); start = start.AddDays(7))
					length++;

				best = Math.Max(best, length);
			}
			return best;
		}

		/// <summary>
		/// The run of play days ending today, or yesterday when today is not played yet. A session
		/// that has not happened yet—its start lands in the future—does not count as a day played,
		/// so a phone clock set ahead cannot inflate the streak.
		/// </summary>
		private static int RunEndingAt(DateTime today, PlayDays days)
		{
			// The same grace applies to days: an unplayed today does not break yesterday's run.
			// For example, if yesterday and the two days before were played, this gives 3.
			DateTime day = days.HasPlayedOn(today) ? today : today.AddDays(-1);

			int run = 0;
			while (days.HasPlayedOn(day))
			{
				run++;
				day = day.AddDays(-1);
			}

			return run;
		}

		/// <remarks>A session that has not happened yet—its start lands in the future—ends the run.</remarks>
		private static int LongestRun(DateTime today, PlayDays days)
		{
			int best = 0;
			int run = 0;
			DateTime previous = DateTime.MinValue;

			foreach (DateTime date in days.PlayedDates)
			{
				// This breaks rather than skips, so it relies on PlayedDates coming in ascending
				// order; the consecutive check below depends on that order too.
				if (date > today)
					break;

				// The first date never follows DateTime.MinValue, so it always starts a run of 1.
				// A repeated date also resets the run to 1.
				run = date == previous.AddDays(1) ? run + 1 : 1;
				previous = date;
				best = Math.Max(best, run);
			}

			return best;
		}
	}
}
