/*
 * Holds saved badge progress grouped by calendar month. BadgeHistoryContainer keeps a list of
 * BadgeMonthHistory entries, newest first. Each month has one BadgeInfoContainer for each of Arms,
 * Core, Cognitive and Legs, which adds reported time and steps its BadgeType up a rung whenever
 * the current rung's required time is reached, carrying any excess forward.
 * ChallengeLevelContainer separately stores one module's clinician and patient difficulty choices,
 * bounded by 1, 10 and the highest unlocked level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using General.Badges;
using General.Debugging;
using General.JaltadorAnalytics;
using JetBrains.Annotations;
using UnityEngine;
using Globals = General.Globals;

#pragma warning disable 649
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable NotAccessedField.Local
// ReSharper disable InconsistentNaming
// ReSharper disable FieldCanBeMadeReadOnly.Global
// ReSharper disable FieldCanBeMadeReadOnly.Local
// ReSharper disable ConvertToAutoProperty
// ReSharper disable EnumUnderlyingTypeIsInt

namespace Jaltador.Serializable
{
	// Top-level container
	[Serializable]
	public class BadgeHistoryContainer
	{
		/// <summary>
		/// Kept newest first: SetCurrentMonth inserts at index 0 and MonthFor inserts before the
		/// first older entry, and GetPreviousMonth depends on this order.
		/// </summary>
		[ES3Serializable]
		private List<BadgeMonthHistory> _history = new List<BadgeMonthHistory>();
		/// <summary>
		/// Filled once on first use and never recomputed, so a container kept across a month change
		/// keeps returning the earlier month.
		/// </summary>
		private BadgeMonthHistory _currentMonth;
		/// <summary>
		/// Set true only when SetCurrentMonth had to create the month; nothing here clears it.
		/// </summary>
		public bool NewlyAddedCurrentMonth;

		public BadgeMonthHistory CurrentMonth
		{
			get
			{
				if (_currentMonth == null)
					SetCurrentMonth();
				return _currentMonth;
			}
		}

		public List<BadgeMonthHistory> History
		{
			get => _history;
			set => _history = value;
		}

		public BadgeHistoryContainer()
		{

		}

		public BadgeHistoryContainer(List<BadgeMonthHistory> history)
		{
			_history = history;
		}

		public void SetCurrentMonth()
		{
			if (_currentMonth != null) return;
			var today = DateTime.Today;
			_currentMonth = _history.FirstOrDefault(h => (int) h.Month == today.Month && h.Year == today.Year);
			if (_currentMonth == null)
			{
				_currentMonth = new BadgeMonthHistory(DateTime.Today);
				_history.Insert(0, _currentMonth);
				NewlyAddedCurrentMonth = true;
			}
		}

		[CanBeNull]
		public BadgeMonthHistory GetPreviousMonth()
		{
			// Returns whatever is second in the newest-first list, which is the latest stored
			// month before the newest one, not necessarily the calendar month before.
			if (_history.Count <= 1) return null;
			return _history[1];
		}

		public BadgeMonthHistory MonthFor(DateTime localDate)
		{
			var month = (Month) localDate.Month;
			var year = localDate.Year;
			var badgeHistory = _history.FirstOrDefault(h => h.Month == month && h.Year == year);
			if (badgeHistory != null)
				return badgeHistory;
			var newBadge = new BadgeMonthHistory(localDate);
			// Finds the first entry older than the target and inserts there; -1 means every entry
			// is newer, so the new month is appended. With entries for months 5 and 3 of one year,
			// a month-4 target gets index 1 and lands between them.
			var insertAt = _history.FindIndex(h => h.Year < year || (h.Year == year && h.Month < month));
			_history.Insert(insertAt < 0 ? _history.Count : insertAt, newBadge);
			return newBadge;
		}
	}

	// Container for badges
	[Serializable]
	public class BadgeInfoContainer
	{
		public BadgeCategory BadgeCategory { get; set; }
		public BadgeType BadgeType { get; set; }
		/// <summary>
		/// Stores New as Bronze; RungFromStored reverses this by reading a stored Bronze back as
		/// New while total time is still below the New rung's upgrade requirement.
		/// </summary>
		public BadgeType StoredBadgeType
		{
			get => BadgeType == BadgeType.New ? BadgeType.Bronze : BadgeType;
		}
		public static BadgeType RungFromStored(BadgeType stored, TimeSpan totalTime)
		{
			return stored == BadgeType.Bronze && totalTime < BadgeVariables.TimeRequiredToUpgradeBadge(BadgeType.New) ? BadgeType.New : stored;
		}
		/// <summary>
		/// Both kept as float seconds; the TimeSpan properties below convert on every get and set.
		/// </summary>
		[SerializeField] private float _timeAccumulatedThisLevel;
		[SerializeField] private float _totalTime;

		/// <summary>
		/// Progress within the current rung, clamped to 0..1: 90 s accumulated against a 120 s
		/// requirement gives 0.75.
		/// </summary>
		public float PercentCompletion => Mathf.Clamp01(_timeAccumulatedThisLevel / (float) BadgeVariables.TimeRequiredToUpgradeBadge(BadgeType).TotalSeconds);

		public TimeSpan TimeAccumulatedThisLevel
		{
			get => TimeSpan.FromSeconds(_timeAccumulatedThisLevel);
			set => _timeAccumulatedThisLevel = (float) value.TotalSeconds;
		}
		public TimeSpan TotalTime
		{
			get => TimeSpan.FromSeconds(_totalTime);
			set => _totalTime = (float) value.TotalSeconds;
		}
		public BadgeInfoContainer()
		{
			
		}

		public BadgeInfoContainer(BadgeInfoContainer info)
		{
			BadgeCategory = info.BadgeCategory;
			BadgeType = info.BadgeType;
			TimeAccumulatedThisLevel = info.TimeAccumulatedThisLevel;
			TotalTime = info.TotalTime;
		}

		public BadgeInfoContainer(BadgeCategory category)
		{
			BadgeCategory = category;
			BadgeType = BadgeType.New;
			TimeAccumulatedThisLevel = TimeSpan.Zero;
			TotalTime = TimeSpan.Zero;			
		}

		/// <summary>
		/// Both totals keep growing at Diamond, but the upgrade check is skipped there. At most one
		/// rung is gained per call, and the excess carries over to the next call.
		/// </summary>
		public void ReportTimeEarned(TimeSpan timeEarned)
		{
			TimeAccumulatedThisLevel += timeEarned;
			TotalTime += timeEarned;
			if (BadgeType == BadgeType.Diamond) return;
			if (TimeAccumulatedThisLevel >= BadgeVariables.TimeRequiredToUpgradeBadge(BadgeType))
				IncreaseBadgeLevel();
		}

		private void IncreaseBadgeLevel()
		{
			var currentLevelTimeRequired = BadgeVariables.TimeRequiredToUpgradeBadge(BadgeType);
			// Relies on the BadgeType values being consecutive in rung order, up to Diamond.
			BadgeType = BadgeType + 1;
			// Sent after the increment, so the analytic reports the newly reached rung.
			Globals.Singleton<AnalyticsManager>.Instance.SendBadgeAnalytic(BadgeType, BadgeCategory, this);

			if (BadgeType == BadgeType.Diamond)
			{
				// Setting the time to equal the requirement to upgrade will allow the meters to stop dead at 100%
				TimeAccumulatedThisLevel = currentLevelTimeRequired;
				return;
			}

			// Carries the excess forward: with a 100 s requirement, 80 s accumulated plus 50 s
			// earned upgrades the badge and leaves 30 s.
			TimeAccumulatedThisLevel -= currentLevelTimeRequired;
		}
	}

	// Container for all badges of a specific month
	[Serializable]
	public class BadgeMonthHistory
	{
		[ES3Serializable] private Month _month;
		[ES3Serializable] private int _year;
		[ES3Serializable] private List<BadgeInfoContainer> _badges = new List<BadgeInfoContainer>();

		public List<BadgeInfoContainer> Badges
		{
			get => _badges;
			set => _badges = value;
		}

		public Month Month
		{
			get => _month;
			set => _month = value;
		}

		public int Year
		{
			get => _year;
			set => _year = value;
		}

		public BadgeMonthHistory()
		{
			
		}
		
		public BadgeMonthHistory(DateTime date)
		{
			// Every new month starts with a fresh New badge for each of the four categories.
			ResetBadges();
			_month = (Month) date.Month;
			_year = date.Year;
		}

		public void ResetBadges()
		{
			_badges = new List<BadgeInfoContainer>()
			{
				new BadgeInfoContainer(BadgeCategory.Arms),
				new BadgeInfoContainer(BadgeCategory.Core),
				new BadgeInfoContainer(BadgeCategory.Cognitive),
				new BadgeInfoContainer(BadgeCategory.Legs)
			};
		}

		public BadgeInfoContainer GetBadgeForCategory(BadgeCategory category)
		{
			// First throws InvalidOperationException when no badge has the category, for example
			// if a loaded list lacks one.
			return _badges.First(b => b.BadgeCategory == category);
		}

		public void ReportTimeEarned(BadgeProgress badgeProgress)
		{
			GetBadgeForCategory(badgeProgress.Category).ReportTimeEarned(badgeProgress.TimeEarned);
		}
	}

	[Serializable]
	public class ChallengeLevelContainer
	{
		/// <summary>
		/// Lowest difficulty and the default unlock; the setters use 10 as the upper bound.
		/// </summary>
		private const int DefaultUnlockedDifficulty = 1;
		
		[SerializeField]
		private General.Configuration.ModuleType _moduleType;

		[SerializeField]
		private int _playerSelectedDifficulty;

		[SerializeField]
		private int _clinicianSelectedDifficulty;

		[SerializeField]
		private int _maxUnlockedDifficulty;
		
		public ChallengeLevelContainer()
		{
			_moduleType = General.Configuration.ModuleType.None;
		}
		
		public ChallengeLevelContainer(General.Configuration.ModuleType moduleType, int startingLevel)
		{
			_moduleType = moduleType;
			_playerSelectedDifficulty = startingLevel;
			_clinicianSelectedDifficulty = startingLevel;
			// The unlock floor is 1 even if startingLevel is 0 or negative, while both selections
			// keep startingLevel unclamped.
			_maxUnlockedDifficulty = Mathf.Max(startingLevel, DefaultUnlockedDifficulty);
		}
		
		public ChallengeLevelContainer(General.Configuration.ModuleType moduleType, int playerSelectedDifficulty, int clinicianSelectedDifficulty, int maxUnlockedDifficulty)
		{
			_moduleType = moduleType;
			_playerSelectedDifficulty = playerSelectedDifficulty;
			_clinicianSelectedDifficulty = clinicianSelectedDifficulty;
			_maxUnlockedDifficulty = maxUnlockedDifficulty;
		}
		
		public General.Configuration.ModuleType ModuleType => _moduleType;

		public int MaxUnlockedDifficulty => _maxUnlockedDifficulty;

		/// <summary>
		/// User types other than Clinician and Patient log an error and fall back to difficulty 1.
		/// </summary>
		public int GetSelectedDifficulty(General.Configuration.UserType userType)
		{
			switch (userType)
			{
				case General.Configuration.UserType.Clinician:
					return _clinicianSelectedDifficulty;
				case General.Configuration.UserType.Patient:
					return _playerSelectedDifficulty;
				default:
					DebugUtils.LogErrorUnlessEditor($"No selectable difficulty for {userType}");
					return DefaultUnlockedDifficulty;
			}
		}
		
		public void SetSelectedDifficulty(int difficulty, General.Configuration.UserType userType)
		{
			// The clinician's choice is always stored, and it is copied to the patient selection
			// only when unlocked. With max unlocked 4, setting 6 changes only the clinician value,
			// while setting 3 changes both.
			difficulty = Mathf.Clamp(difficulty, DefaultUnlockedDifficulty, 10);
			switch (userType)
			{
				case General.Configuration.UserType.Clinician:
					_clinicianSelectedDifficulty = difficulty;
					if (difficulty <= _maxUnlockedDifficulty)
						_playerSelectedDifficulty = difficulty;
					break;
				case General.Configuration.UserType.Patient:
					// A patient request above the unlocked level is ignored without any message.
					if (difficulty <= _maxUnlockedDifficulty)
						_playerSelectedDifficulty = difficulty;
					break;
				default:
					DebugUtils.LogErrorUnlessEditor($"No settable difficulty for {userType}");
					break;
			}
		}

		public void SetMaxUnlockedDifficulty(int unlockedDifficulty)
		{
			unlockedDifficulty = Mathf.Clamp(unlockedDifficulty, DefaultUnlockedDifficulty, 10);
			// Clamped first, so 12 becomes 10; the unlock level only rises, and lower values are
			// dropped.
			if (unlockedDifficulty < _maxUnlockedDifficulty) return;
			_maxUnlockedDifficulty = unlockedDifficulty;
		}
	}
}
