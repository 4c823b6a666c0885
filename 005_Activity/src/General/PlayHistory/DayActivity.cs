using System;

namespace General.PlayHistory
{
	/// <summary>
	/// One day on the member data weekly bar chart. Held as plain data so the math in
	/// <see cref="WeekActivity"/> can be exercised without a user, the clock or the play history file.
	/// </summary>
	public readonly struct DayActivity
	{
		public DateTime Date { get; }
		public int Minutes { get; }
		public int SessionCount { get; }
		public bool IsToday { get; }
		public bool IsFuture { get; }

		/// <summary>
		/// Playing is judged by session count, not minutes, so a day with sessions but 0 minutes
		/// still counts as played.
		/// </summary>
		public bool HasPlayed => SessionCount > 0;

		/// <summary>
		/// Values are stored as given, and the date is not truncated to a day.
		/// </summary>
		public DayActivity(DateTime date, int minutes, int sessionCount, bool isToday, bool isFuture)
		{
			Date = date;
			Minutes = minutes;
			SessionCount = sessionCount;
			IsToday = isToday;
			IsFuture = isFuture;
		}
	}
}
