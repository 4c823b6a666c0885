/*
 * Maps slalom's five configs from levels 1 to 10 to concrete values: squat difficulty, time
 * between squats, time between weight shifts, weight shift amount and reaction time. Each
 * current-value property looks up the level that the base provider reports for its name.
 * GetConfigValue turns these values into invariant-culture strings, and
 * GetConfigValueDisplayString formats a given level's value with its unit. Squat difficulty is
 * computed from the level instead of being read from a table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using General.Extensions;
using UnityEngine;

namespace Activity.Configs
{
	public class SlalomConfigProvider : ConfigProvider
	{
		/// <summary>
		/// Equal to GetSquatDifficulty(10), which is 10 - 1.
		/// </summary>
		public const int MaxSquatDifficulty = 9;
		
		/// <summary>
		/// Amount of time between the end of one squat and the beginning of the next squat, in seconds
		/// </summary>
		private readonly Dictionary<int, float> _mapLevelToTimeBetweenSquats = new Dictionary<int, float>
		{
			{1, 6.0f},
			{2, 5.5f},
			{3, 5.0f},
			{4, 4.0f},
			{5, 3.5f},
			{6, 3.0f},
			{7, 2.66f},
			{8, 2.33f},
			{9, 2.0f},
			{10, 1.75f}
		};

		/// <summary>
		/// Amount of time between the end of one weight shift to a hip and the beginning of weight shift to the next hip, in seconds
		/// </summary>
		private readonly Dictionary<int, float> _mapLevelToTimeBetweenWeightShifts = new Dictionary<int, float>
		{
			{1, 4.0f},
			{2, 3.5f},
			{3, 3.0f},
			{4, 2.5f},
			{5, 2.0f},
			{6, 1.8f},
			{7, 1.6f},
			{8, 1.3f},
			{9, 1.15f},
			{10, 1.0f}
		};

		/// <summary>
		/// The amount of weight that the user will have to shift when weight shifting, as a normalized value
		/// </summary>
		private readonly Dictionary<int, float> _mapLevelToWeightShiftAmount = new Dictionary<int, float>
		{
			{1, 0.1f},
			{2, 0.2f},
			{3, 0.3f},
			{4, 0.4f},
			{5, 0.5f},
			{6, 0.6f},
			{7, 0.7f},
			{8, 0.8f},
			{9, 0.9f},
			{10, 1.0f}
		};

		/// <summary>
		/// Reaction time in seconds, from 5.0 down to 1.25. The first eight entries match the rock
		/// climb table.
		/// </summary>
		private readonly Dictionary<int, float> _mapLevelToReactionTime = new Dictionary<int, float>()
		{
			{1, 5.0f},
			{2, 4.25f},
			{3, 3.66f},
			{4, 3.33f},
			{5, 3.0f},
			{6, 2.66f},
			{7, 2.33f},
			{8, 2.0f},
			{9, 1.6f},
			{10, 1.25f}
		};

		public SlalomConfigProvider(IActivityLevel level) : base(level)
		{
			
		}

		public override List<ConfigName> GetActivityConfigNames()
		{
			var configNames = new List<ConfigName>
			{
				ConfigName.SquatDifficulty,
				ConfigName.TimeBetweenSquats,
				ConfigName.TimeBetweenWeightShifts,
				ConfigName.WeightShiftAmount,
				ConfigName.ReactionTime
			};

			return configNames;
		}

		public override string GetConfigValue(ConfigName configName)
		{
			switch (configName)
			{
				case ConfigName.SquatDifficulty:
					// The level offset is already applied here, so level 1 returns "0".
					return SquatDifficulty.ToString();
				case ConfigName.TimeBetweenSquats:
					return TimeBetweenSquats.ToString(CultureInfo.InvariantCulture);
				case ConfigName.TimeBetweenWeightShifts:
					return TimeBetweenWeightShifts.ToString(CultureInfo.InvariantCulture);
				case ConfigName.WeightShiftAmount:
					return WeightShiftAmount.ToString(CultureInfo.InvariantCulture);
				case ConfigName.ReactionTime:
					return ReactionTime.ToString(CultureInfo.InvariantCulture);
				default:
					throw new ArgumentOutOfRangeException("configName", configName, null);
			}
		}

		public override string GetConfigValueDisplayString(ConfigName configName, int level)
		{
			switch (configName)
			{
				case ConfigName.SquatDifficulty:
					var squatDiff = GetSquatDifficulty(level);
					// Example: level 4 displays as "Level 3".
					return $"Level {squatDiff.ToString()}";
				case ConfigName.TimeBetweenSquats:
					var timeBetweenSquats = _mapLevelToTimeBetweenSquats[level];
					return $"{timeBetweenSquats.ToString(CultureInfo.InvariantCulture)}s";
				case ConfigName.TimeBetweenWeightShifts:
					var timeBetweenWeightShifts = _mapLevelToTimeBetweenWeightShifts[level];
					return $"{timeBetweenWeightShifts.ToString(CultureInfo.InvariantCulture)}s";
				case ConfigName.WeightShiftAmount:
					var weightShiftAmount = _mapLevelToWeightShiftAmount[level];
					// Rounded to a whole percent. Example: level 3 holds 0.3, and 100 * 0.3f in
					// float arithmetic rounds to 30%.
					return $"{Mathf.RoundToInt(100.0f * weightShiftAmount)}%";
				case ConfigName.ReactionTime:
					var val = _mapLevelToReactionTime[level];
					return $"{val.ToString(CultureInfo.InvariantCulture)}s";
				default:
					throw new ArgumentOutOfRangeException("configName", configName, null);
			}
		}

		public float GetMaxTimeBetweenSquats()
		{
			// Scans every entry. With this table it returns 6.0, the level 1 value.
			return _mapLevelToTimeBetweenSquats.Max(t => t.Value);
		}

		public int SquatDifficulty
		{
			get
			{
				var level = GetConfigLevel(ConfigName.SquatDifficulty);
				return GetSquatDifficulty(level);
			}
		}

		/// <summary>
		/// Converts the 1-based level to a 0-based difficulty: level 1 gives 0 and level 10 gives
		/// 9.
		/// </summary>
		private int GetSquatDifficulty(int level)
		{
			return (level - 1);
		}

		public float TimeBetweenSquats
		{
			// As with every table here, a level without an entry throws KeyNotFoundException.
			get { return _mapLevelToTimeBetweenSquats[GetConfigLevel(ConfigName.TimeBetweenSquats)]; }
		}

		public float WeightShiftAmount
		{
			get { return _mapLevelToWeightShiftAmount[GetConfigLevel(ConfigName.WeightShiftAmount)]; }
		}

		public float TimeBetweenWeightShifts
		{
			get { return _mapLevelToTimeBetweenWeightShifts[GetConfigLevel(ConfigName.TimeBetweenWeightShifts)]; }
		}

		public float ReactionTime
		{
			get
			{
				var level = GetConfigLevel(ConfigName.ReactionTime);
				return _mapLevelToReactionTime[level];
			}
		}
	}
}
