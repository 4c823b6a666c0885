using System;

namespace General.PlayHistory
{
	/// <summary>
	/// The <see cref="TypicalDay"/> reads a difference against how the member usually plays.
	/// Totals and counts are accumulated rather than kept as a list, so memory stays constant
	/// however long the history runs.
	/// </summary>
	public class TypicalDay
	{
		// Today is kept apart from the other days, since one's own stretch should not count as
		// the baseline it is measured against.
		readonly DateTime _today;
		int _totalWithoutToday;
		int _daysWithoutToday;
		int _todayMinutes;

		public TypicalDay(DateTime today)
		{
			_today = today.Date;
		}

		public void Add(DateTime date, int minutes)
		{
			// Only the date part is compared, so any time on today's date counts as today.
			if (date.Date == _today)
			{
				// A later call for today replaces the earlier value rather than adding to it,
				// while each other call counts as a separate day.
				_todayMinutes = minutes;
			}
			else
			{
				_totalWithoutToday += minutes;
				_daysWithoutToday++;
			}
		}

		/// <summary>
		/// How this member usually plays, in minutes. Average of the days actually played.
		/// When today is not above that average, exclude it, so a stretch that is still running does
		/// not drag the average down and read as its own cause. Average is rounded to the nearest
		/// minute, never below 1, so a play day always reads as at least a minute.
		/// </summary>
		public int Minutes
		{
			get
			{
				// With no other days, the result is today's minutes, at least 1, or 0 when today
				// is 0.
				if (_daysWithoutToday == 0)
					return Round(_todayMinutes, _todayMinutes > 0 ? 1 : 0);

				double average = (double) _totalWithoutToday / _daysWithoutToday;
				// For example, with other days of 20 and 30, the average is 25. Today at 10 gives
				// 25, while today at 40 gives (50+40)/3 = 30.
				if (_todayMinutes <= average)
					return Round(_totalWithoutToday, _daysWithoutToday);

				return Round(_totalWithoutToday + _todayMinutes, _daysWithoutToday + 1);
			}
		}

		static int Round(int total, int count)
		{
			if (count <= 0)
				return 0;

			// Halves round up; for example, 2.5 minutes reads as 3.
			return Math.Max(1, (int) Math.Round((double) total / count, MidpointRounding.AwayFromZero));
		}
	}
}
