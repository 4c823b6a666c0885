namespace General.PlayHistory
{
	/// <summary>
	/// The streak over both calendars at once: days (<see cref="Days"/>) and weeks (<see cref="Weeks"/>).
	/// </summary>
	/// <remarks>Most members show days; a member for whom every day is too demanding shows weeks.</remarks>
	public readonly struct PlayStreaks
	{
		public PlayStreak Days { get; }
		public PlayStreak Weeks { get; }

		/// <summary>The streak to show: weeks when it is the running one, else days.</summary>
		/// <remarks>A streak is counted in whichever part of the calendar was being kept, so a run left over from days means nothing once the member has switched to weeks; while neither is running, the one with the better best is shown, weeks on a tie.</remarks>
		public PlayStreak Shown => WeeksLead ? Weeks : Days;

		/// <summary>The streak that is not shown.</summary>
		public PlayStreak Other => WeeksLead ? Days : Weeks;

		private bool WeeksLead
		{
			get
			{
				// The longer running streak wins outright.
				if (Weeks.Running != Days.Running)
					return Weeks.Running > Days.Running;

				// Nothing running, or the same run in both: show the one that has been set.
				return Weeks.Running > 0 || Weeks.Best >= Days.Best;
			}
		}

		public PlayStreaks(PlayStreak days, PlayStreak weeks)
		{
			Days = days;
			Weeks = weeks;
		}

		public static PlayStreaks Current(PlayDays days) => AsOf(TimeProvider.LocalNow, days);

		public static PlayStreaks AsOf(System.DateTime localNow, PlayDays days) =>
			new PlayStreaks(PlayStreak.AsOf(localNow, days), PlayStreak.WeeksAsOf(localNow, days));
	}
}
