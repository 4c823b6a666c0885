namespace General.PlayHistory
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::Activity.Configs;
	using General.Badges;
	using General.Configuration;
	using General.Globals;
	using General.Mountains;
	using General.Save;
	using Jaltador.Serializable;
	using Metrics;
	using UnityEngine;
	using WCF;
	using Debug = UnityEngine.Debug;
	using Random = System.Random;

	/// <summary>
	/// An invented session, for checking the Member Data pages on a fresh account.
	/// </summary>
	public sealed class SimulatedSession
	{
		public DateTime LocalStart;
		public TimeSpan Length;
		public ModuleType Activity;
		public int Difficulty;
		public RPEValue Rpe;
		public int Score;
		public float Stars;

		/// <summary>The invented movement metrics, beyond what <see cref="ToResult"/> adds.</summary>
		public List<IMetric> Movements = new List<IMetric>();

		/// <summary>The badge-time the session earned.</summary>
		public List<BadgeProgress> Earned = new List<BadgeProgress>();

		public DateTime LocalEnd => LocalStart + Length;

		/// <summary>The session as the server would have recorded it.</summary>
		public HomeResult ToResult()
		{
			// The stored start carries an offset made from local time, and the end below is that
			// start plus Length.
			DateTimeOffset start = DebugPlayHistory.ToOffset(LocalStart);

			List<IMetric> metrics = new List<IMetric>
			{
				new TimeMetric(MetricID.timeToSuccess) { ValueAsTimeSpan = Length },
				new Metric<int>(MetricID.ratePerceivedExertionV2, MetricUnit.None) { ValueTyped = (int) Rpe },
				new Metric<int>(MetricID.pointScore, MetricUnit.None) { ValueTyped = Score },
				new Metric<float>(MetricID.fiveStarScore, MetricUnit.None) { ValueTyped = Stars },
			};
			// Movements are appended after the four base metrics, so every result begins with
			// time, RPE, score and stars.
			metrics.AddRange(Movements);

			return new HomeResult
			{
				StartTime = start,
				EndTime = start + Length,
				IsFinished = true,
				ModuleType = Activity,
				Difficulty = Difficulty,
				Configs = ConfigProvider.AtLevel(Activity, Difficulty, Length),
				RPE = Rpe,
				ScoreVersion = 2,
				BadgeProgress = Earned,
				Metrics = metrics,
			};
		}
	}

	/// <summary>
	/// Invents a play history for a member, for checking the Member Data pages without playing for
	/// weeks.
	/// </summary>
	/// <remarks>
	/// The estimates are deliberately simple—they exist to show the shape of the data.
	/// </remarks>
	public static class SimulatedPlayHistory
	{
		/// <summary>Every module that appears in the history, so the stats have each metric behind them.</summary>
		public static readonly ModuleType[] Catalogue =
		{
			ModuleType.BallMaze,
			ModuleType.Cycling,
			ModuleType.Pickleball_Volley,
			ModuleType.Rafting,
			ModuleType.RockClimb,
			ModuleType.Slalom,
			ModuleType.Temple,
		};

		/// <summary>How far back the history goes, counted in weeks.</summary>
		public const int Weeks = 13;
		/// <summary>
		/// The days played per week are uniform in this inclusive range, capped by the days that
		/// have already passed this week.
		/// </summary>
		public const int MinDaysPerWeek = 4;
		public const int MaxDaysPerWeek = 5;

		/// <summary>Sessions on a day, uniform in these bounds.</summary>
		public const int MinSessionsPerDay = 1;
		public const int MaxSessionsPerDay = 3;

		/// <summary>
		/// The first session of a day starts on a whole hour in 8..18 inclusive, plus 0..59
		/// minutes.
		/// </summary>
		private const int EarliestStartHour = 8;
		private const int LatestStartHour = 18;
		private const int MinGapMinutes = 5;
		private const int MaxGapMinutes = 60;

		/// <summary>
		/// Points earned per minute at the easiest and hardest difficulty. A module that
		/// runs towards a distance reads as slow here, and the points follow its time.
		/// </summary>
		private static Vector2 ScorePerMinute(ModuleType activity)
		{
			// Variants map to their main module here, so a variant such as Pickleball_Volley takes
			// its parent's rate. Unlisted modules, Rafting among them, fall to the default.
			switch (ModuleTypeHelper.GetMainModuleType(activity))
			{
				case ModuleType.BallMaze: return new Vector2(4f, 8f);
				case ModuleType.Cycling: return new Vector2(7f, 25f);
				case ModuleType.Pickleball: return new Vector2(6f, 12f);
				case ModuleType.RockClimb: return new Vector2(16f, 18f);
				case ModuleType.Slalom: return new Vector2(12f, 40f);
				case ModuleType.Temple: return new Vector2(10f, 28f);
				default: return new Vector2(20f, 40f);
			}
		}

		/// <summary>A short round, for modules that run towards a distance or a count.</summary>
		private static (int Min, int Max) LengthMinutes(ModuleType activity)
		{
			// This matches the exact activity, not its main module, so only Slalom itself gets the
			// short round.
			switch (activity)
			{
				case ModuleType.Slalom:
					return (3, 5);

				default:
					return (5, 10);
			}
		}

		/// <summary>The invented sessions: <see cref="Weeks"/> weeks, ending today.</summary>
		/// <remarks>Improves all the way through, so the first week reads as a beginner's and the most recent as where the member has got to.</remarks>
		public static List<SimulatedSession> Plan(DateTime localToday, SimpleStance stance, Random rng)
		{
			DateTime today = localToday.Date;
			DateTime thisWeek = WeekActivity.WeekStartFor(today);

			var sessions = new List<SimulatedSession>();
			for (int week = 0; week < Weeks; week++)
			{
				// Week 0 is the current week, and weeks run backwards from it.
				DateTime monday = thisWeek.AddDays(-7 * week);

				// The oldest week starts from nothing, the most recent one at full progress.
				float progress = 1f - week / 12f;

				foreach (DateTime day in PickDays(monday, today, rng))
					sessions.AddRange(PlanDay(day, progress, stance, rng));
			}

			// Sessions are produced newest week first, so they are sorted to make the result
			// chronological.
			return sessions.OrderBy(s => s.LocalStart).ToList();
		}

		private static List<DateTime> PickDays(DateTime monday, DateTime today, Random rng)
		{
			// Days after today are dropped, so the current week may offer fewer than
			// MinDaysPerWeek days. On a Monday it offers only one.
			var days = Enumerable.Range(0, 7).Select(offset => monday.AddDays(offset))
				.Where(day => day <= today)
				.ToList();

			// Next has an exclusive upper bound, hence the +1. Taking the minimum keeps count no
			// larger than the days available.
			int count = Math.Min(rng.Next(MinDaysPerWeek, MaxDaysPerWeek + 1), days.Count);

			// A partial shuffle, so the days played are picked at random.
			for (int i = 0; i < count; i++)
			{
				// Each of the first count positions takes a random pick from the ones still
				// unchosen, so no day is picked twice.
				int j = rng.Next(i, days.Count);
				(days[i], days[j]) = (days[j], days[i]);
			}

			return days.Take(count).OrderBy(day => day).ToList();
		}

		private static IEnumerable<SimulatedSession> PlanDay(DateTime day, float progress, SimpleStance stance, Random rng)
		{
			int count = rng.Next(MinSessionsPerDay, MaxSessionsPerDay + 1);
			// MaxGapMinutes is used here only as the minute range, so the offset is 0..59.
			DateTime at = day.AddHours(rng.Next(EarliestStartHour, LatestStartHour + 1)).AddMinutes(rng.Next(0, MaxGapMinutes));

			for (int i = 0; i < count; i++)
			{
				SimulatedSession session = PlanSession(at, progress, stance, rng);
				yield return session;

				// The next session starts 5..60 minutes after this one ends. A day of three late
				// sessions can run past midnight into the next date.
				at = session.LocalEnd.AddMinutes(rng.Next(MinGapMinutes, MaxGapMinutes + 1));
			}
		}

		private static SimulatedSession PlanSession(DateTime start, float progress, SimpleStance stance, Random rng)
		{
			ModuleType activity = Catalogue[rng.Next(Catalogue.Length)];
			var (lengthMin, lengthMax) = LengthMinutes(activity);
			int minutes = rng.Next(lengthMin, lengthMax + 1);

			// Difficulty is 1 plus round(progress*5) plus 0..2, so it lies between 1 and 8. The
			// clamp to 1..10 never bites with progress in 0..1.
			int difficulty = Mathf.Clamp(1 + Mathf.RoundToInt(progress * 5) + rng.Next(0, 3), 1, 10);
			// Performance ranges from 0.6..0.9 for the first week up to 1.0..1.3 for the latest.
			float performance = 0.6f + 0.4f * progress + (float) rng.NextDouble() * 0.3f;

			// A session earns points in proportion to how long it lasted, at a rate that grows
			// with the difficulty, scaled by the performance.
			Vector2 perMinute = ScorePerMinute(activity);
			// This maps difficulty 1..10 onto 0..1. For example, difficulty 4 gives 1/3, and
			// Cycling then earns 7 + 18/3 = 13 points a minute.
			float rate = (difficulty - 1f) / 9f;
			float pointsPerMinute = Mathf.Lerp(perMinute.x, perMinute.y, rate);

			int score = Mathf.RoundToInt(pointsPerMinute * minutes * performance);
			// Stars reach the 5 cap only once performance is at least about 1.19, and never fall
			// below 0.5.
			float stars = Mathf.Clamp(performance * 4.2f, 0.5f, 5f);

			SimulatedSession session = new SimulatedSession
			{
				LocalStart = start,
				Length = TimeSpan.FromMinutes(minutes),
				Activity = activity,
				Difficulty = difficulty,
				Rpe = PickRpe(rng),
				Score = score,
				Stars = stars,
			};

			session.Movements.AddRange(Movements(activity, minutes, performance, stance, rng));
			// Badge time is drawn from session.Length, so its totals match the session lengths.
			session.Earned.AddRange(BadgeProgressFor(activity, session.Length, stance, rng));
			return session;
		}

		/// <summary>Mostly “just right”—or the easier adjacent answer—with rarer highs and lows, as a member answers.</summary>
		private static RPEValue PickRpe(Random rng)
		{
			// The shares are 20% Easy, 60% JustRight, 15% Hard and 5% VeryHard.
			int roll = rng.Next(100);
			if (roll < 20) return RPEValue.Easy;
			if (roll < 80) return RPEValue.JustRight;
			if (roll < 95) return RPEValue.Hard;
			return RPEValue.VeryHard;
		}

		/// <summary>
		/// The movement counts one module reports, near what a session of it reads as.
		/// </summary>
		public static IEnumerable<IMetric> Movements(ModuleType activity, int minutes, float performance, SimpleStance stance, Random rng)
		{
			// Counts scale with minutes and performance and are never below 1.
			int Count(float perMinuteMin, float perMinuteMax) =>
				Mathf.Max(1, Mathf.RoundToInt(Range(perMinuteMin, perMinuteMax) * minutes * performance));

			// Distances are rounded to one decimal place.
			float Distance(float perMinuteMin, float perMinuteMax) =>
				(float) Math.Round(Range(perMinuteMin, perMinuteMax) * minutes * performance, 1);

			float Range(float min, float max) => min + (float) rng.NextDouble() * (max - min);

			switch (ModuleTypeHelper.GetMainModuleType(activity))
			{
				case ModuleType.BallMaze:
					yield return new IntMetric(MetricID.numTrunkFlexions) { ValueTyped = Count(15, 30) };
					break;

				case ModuleType.Slalom:
					yield return new IntMetric(MetricID.numWeightShifts) { ValueTyped = Count(8, 14) };
					yield return new IntMetric(MetricID.numSquats) { ValueTyped = Count(2, 4) };
					break;

				case ModuleType.RockClimb:
					yield return new DistanceMetric(MetricID.distSidestepped) { ValueTyped = Distance(3, 6) };
					yield return new IntMetric(MetricID.numArmRaises) { ValueTyped = Count(5, 10) };
					break;

				case ModuleType.Cycling:
					yield return new IntMetric(MetricID.numKneeRaises) { ValueTyped = Count(25, 45) };
					yield return new IntMetric(MetricID.numArmLateralExtensions) { ValueTyped = Count(3, 8) };
					break;

				case ModuleType.Rafting:
					yield return new IntMetric(MetricID.numArmRaises) { ValueTyped = Count(6, 12) };
					yield return new IntMetric(MetricID.numArmLateralExtensions) { ValueTyped = Count(4, 8) };
					break;

				case ModuleType.Temple:
					yield return new DistanceMetric(MetricID.distSidestepped) { ValueTyped = Distance(4, 8) };
					yield return new IntMetric(MetricID.numArmRaises) { ValueTyped = Count(1, 3) };
					yield return new PercentMetric(MetricID.squatSuccess) { ValueTyped = Range(0.7f, 0.95f) };
					yield return new IntMetric(MetricID.numSquats) { ValueTyped = Count(2, 4) };
					yield return new PercentMetric(MetricID.puzzleSuccess) { ValueTyped = Range(0.6f, 1f) };
					yield return new IntMetric(MetricID.numPuzzlesSolved) { ValueTyped = Count(0.4f, 0.8f) };
					break;

				case ModuleType.Pickleball:
					yield return new IntMetric(MetricID.numShots) { ValueTyped = Count(4, 8) };
					yield return new IntMetric(MetricID.pointsScored) { ValueTyped = Count(2, 5) };
					// Sidestep distance is reported only for standing members.
					if (stance == SimpleStance.Standing)
						yield return new DistanceMetric(MetricID.distSidestepped) { ValueTyped = Distance(3, 6) };
					break;
			}
		}

		/// <summary>
		/// The badge-time a session earns: all of it in its primary category, and shares of it
		/// over its secondary categories.
		/// </summary>
		public static IEnumerable<BadgeProgress> BadgeProgressFor(ModuleType activity, TimeSpan length, SimpleStance stance, Random rng)
		{
			BadgeCategory primary = BadgeVariables.GetPrimaryCategoryForModule(activity, stance);
			// A module with no primary category earns secondary time only.
			if (primary != BadgeCategory.None)
				yield return new BadgeProgress { Category = primary, TimeEarned = length };

			var secondaries = BadgeVariables.GetSecondaryCategoriesForModule(activity);
			if (secondaries.Count == 0)
				yield break;

			// Different shares of what is left, so the categories do not all end up equal.
			var weights = secondaries.Select(_ => .5f + (float) rng.NextDouble()).ToList();
			float total = weights.Sum();

			// Several secondary categories share most of the time; a single one gets a smaller slice.
			float covered = secondaries.Count > 1 ? .9f : (.3f + (float) rng.NextDouble() * .2f);

			for (int i = 0; i < secondaries.Count; i++)
			{
				float share = covered * weights[i] / total;
				yield return new BadgeProgress { Category = secondaries[i], TimeEarned = TimeSpan.FromSeconds(Math.Round(length.TotalSeconds * share)) };
			}
		}

		/// <summary>
		/// Writes the sessions to the play history and queues them for the Portal.
		/// </summary>
		/// <remarks>
		/// The badge-time a session earned is entered as well, and the total time played is climbed
		/// on the mountains.
		/// </remarks>
		public static List<HomeResult> Write(IReadOnlyList<SimulatedSession> sessions, PlayHistoryManager history, IPortalServiceValvotix portal, BadgeHistoryContainer badges, MountainManager mountains)
		{
			List<HomeResult> results = sessions.Select(s => s.ToResult()).ToList();
			// A null history, portal, badges or mountains skips only that step; the results are
			// still built and returned.
			history?.SaveAll(results);

			if (portal != null)
			{
				foreach (HomeResult result in results)
					portal.QueueResult(result);
			}

			if (badges != null)
			{
				foreach (SimulatedSession session in sessions)
				foreach (BadgeProgress progress in session.Earned)
					badges.MonthFor(session.LocalStart).ReportTimeEarned(progress);
			}

			if (mountains != null)
				Climb(mountains, TimeSpan.FromTicks(sessions.Sum(s => s.Length.Ticks)));

			return results;
		}

		/// <summary>
		/// Climbs the time through the path, mountain by mountain, exactly as playing the sessions would.
		/// </summary>
		/// <remarks>
		/// Playing them adds to each mountain in turn, carrying any excess onward as a completion—so the
		/// earlier mountains fill up too, not only the last one with a partial distance.
		/// The surplus a completion carries is not something <see cref="MountainManager.ClimbMountain"/>
		/// reports ahead of time, so the climb is done piecewise: each call climbs and returns the
		/// remainder, and the next continues from there.
		/// Keeps climbing while there are mountains to go on; once the ascent is complete there is no mountain left, and whatever remains is simply done with.
		/// </remarks>
		private static void Climb(MountainManager mountains, TimeSpan time)
		{
			// State is loaded before climbing, so the climb continues from the saved position.
			mountains.LoadSync();

			TimeSpan remainder = time;
			while (remainder > TimeSpan.Zero)
			{
				(MountainManager.GetMountainResult result, MountainStateAndData state) = mountains.ClimbMountain(remainder, true, out TimeSpan secondsRemaining);
				// A partial climb that leaves the mountain incomplete ends the loop, and the
				// leftover time is discarded.
				if (result != MountainManager.GetMountainResult.Success || !state.CurrentState.IsComplete)
					return;

				remainder = secondsRemaining;

				// A failure to move on means there is no mountain left, so whatever remains is
				// dropped.
				if (mountains.ProgressToNextMountain().Item1 != MountainManager.GetMountainResult.Success)
					return;
			}
		}

		/// <summary>
		/// Writes a history into the playing user's account.
		/// </summary>
		public static void Fill()
		{
			User user = GlobalBehaviours.Global.UserSettings.PlayingUser;
			if (user == null || !user.HasValidID)
			{
				Debug.LogWarning("[SimulatedPlayHistory] No playing user to fill a history for.");
				return;
			}

			PlayHistoryManager history = Singleton<PlayHistoryManager>.Instance;
			UserSaveData save = GlobalBehaviours.Global.SyncedUserSaveData.Data;
			if (history == null || save == null)
			{
				Debug.LogWarning("[SimulatedPlayHistory] Play history or user save data is not loaded yet.");
				return;
			}

			// A fresh unseeded Random is used, so each fill is different.
			List<SimulatedSession> sessions = Plan(General.TimeProvider.LocalNow, GlobalBehaviours.Global.UserSettings.Stance, new Random());
			List<HomeResult> results = Write(sessions, history, DebugPlayHistory.Portal?.Invoke(), save.Badges, SingletonC<MountainManager>.Instance);
			// The badge manager is notified only after the badges have been written.
			SingletonC<BadgeManager>.Instance.NotifyProgressChanged();
			GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();

			// This counts the distinct start dates, so a session running past midnight counts only
			// toward its start day.
			int days = sessions.Select(s => s.LocalStart.Date).Distinct().Count();
			Debug.LogWarning($"[SimulatedPlayHistory] Filled {results.Count} sessions over {days} days in the " +
				$"last {Weeks} weeks for user {user.ID}, queued to the Portal.");
		}
	}
}
