using System;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// The score the body countdown draws a reminded exercise's remaining time from: 25 when it is due, falling one a minute to 10 fifteen minutes
	/// away, and flat at 10 beyond it.
	/// </summary>
	public static class CountdownScore
	{
		/// <summary>The score an exercise that is due now is drawn at.</summary>
		public const int Nearest = 25;
		/// <summary>The score every reminded exercise further away settles on.</summary>
		public const int Furthest = 10;

		public static int For(int minutesRemaining)
		{
			// 0 minutes gives 25, 6 gives 19, 15 gives 10 and 40 gives 10. Negative minutes count
			// as 0, so an overdue exercise still scores 25.
			return Math.Max(Furthest, Nearest - Math.Max(0, minutesRemaining));
		}
	}
}
