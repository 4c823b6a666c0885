/*
 * Maps the rafting config levels 1 to 10 to concrete values. Range of motion runs as a fraction
 * from 0 at level 1 to 1 at level 10. Reaction time falls from 3.0 at level 1 to 1.6 at level 10.
 * Current values look up the level that the base provider reports for each name, and display
 * strings format a given level's value. When DebugUtils.LowRomEnabled is set, only reaction time
 * is listed as a config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using General.Debugging;

namespace Activity.Configs
{
	public class RaftingConfigProvider : ConfigProvider
	{
		/// <summary>
		/// Keys run from 1 to 10, and looking up any other level throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<int, float> _mapLevelToRangeOfMotion = new Dictionary<int, float>()
		{
			{1, 0.0f},
			{2, 0.1f},
			{3, 0.2f},
			{4, 0.3f},
			{5, 0.4f},
			{6, 0.5f},
			{7, 0.625f},
			{8, 0.75f},
			{9, 0.875f},
			{10, 1.0f}
		};

		private readonly Dictionary<int, float> _mapLevelToReactionTime = new Dictionary<int, float>()
		{
			{1, 3.0f},
			{2, 2.8f},
			{3, 2.6f},
			{4, 2.4f},
			{5, 2.2f},
			{6, 2.1f},
			{7, 2.0f},
			{8, 1.9f},
			{9, 1.77f},
			{10, 1.6f}
		};

		public RaftingConfigProvider(IActivityLevel configLevel) : base(configLevel)
		{
		}

		public override List<ConfigName> GetActivityConfigNames()
		{
			var activityConfigNames = DebugUtils.LowRomEnabled
				? new List<ConfigName>
				{
					ConfigName.ReactionTime
				}
				: new List<ConfigName>()
				{
					ConfigName.ReactionTime,
					ConfigName.RangeOfMotion
				};
			return activityConfigNames;
		}

		public override string GetConfigValue(ConfigName configName)
		{
			switch (configName)
			{
				case ConfigName.RangeOfMotion:
					return RangeOfMotion.ToString(CultureInfo.InvariantCulture);
				case ConfigName.ReactionTime:
					return ReactionTime.ToString(CultureInfo.InvariantCulture);
				default:
					// Any name other than these two throws, whether or not it is listed.
					throw new ArgumentOutOfRangeException("configName", configName, null);
			}
		}

		public override string GetConfigValueDisplayString(ConfigName configName, int level)
		{
			switch (configName)
			{
				case ConfigName.RangeOfMotion:
				{
					var val = _mapLevelToRangeOfMotion[level];
					// Example: level 7 gives 0.625, which displays as 62.5%.
					return $"{(val * 100.0f).ToString(CultureInfo.InvariantCulture)}%";
				}
				case ConfigName.ReactionTime:
				{
					var val = _mapLevelToReactionTime[level];
					// Example: level 9 displays as 1.77s.
					return $"{val.ToString(CultureInfo.InvariantCulture)}s";
				}
				default:
					throw new ArgumentOutOfRangeException("configName", configName, null);
			}
		}

		public float RangeOfMotion
		{
			get
			{
				var level = GetConfigLevel(ConfigName.RangeOfMotion);
				return _mapLevelToRangeOfMotion[level];
			}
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
