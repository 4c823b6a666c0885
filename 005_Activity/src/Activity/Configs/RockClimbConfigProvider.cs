/*
 * Rock climb has one config, reaction time, mapped from levels 1 to 10 to values falling from 5.0
 * to 1.0. The current value uses the level that the base provider reports. The display string
 * shows a given level's value in seconds. Any other config name throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Activity.Configs
{
	public class RockClimbConfigProvider : ConfigProvider
	{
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
			{9, 1.5f},
			{10, 1.0f}
		};

		public RockClimbConfigProvider(IActivityLevel configLevel) : base(configLevel)
		{
		}

		public override List<ConfigName> GetActivityConfigNames()
		{
			var activityConfigNames = new List<ConfigName>()
			{
				ConfigName.ReactionTime
			};
			return activityConfigNames;
		}

		public override string GetConfigValue(ConfigName configName)
		{
			if (configName == ConfigName.ReactionTime)
			{
				return ReactionTime.ToString(CultureInfo.InvariantCulture);
			}

			throw new ArgumentOutOfRangeException("configName", configName, null);
		}

		public override string GetConfigValueDisplayString(ConfigName configName, int level)
		{
			if (configName == ConfigName.ReactionTime)
			{
				var val = _mapLevelToReactionTime[level];
				return $"{val.ToString(CultureInfo.InvariantCulture)}s";
			}

			throw new ArgumentOutOfRangeException("configName", configName, null);
		}

		public float ReactionTime
		{
			get
			{
				var level = GetConfigLevel(ConfigName.ReactionTime);
				return _mapLevelToReactionTime[level];
			}
		}

		/// <summary>
		/// ReactionTimeMin reads the level 1 entry, 5.0, and ReactionTimeMax reads the level 10
		/// entry, 1.0.
		/// </summary>
		public float ReactionTimeMin => _mapLevelToReactionTime[1];
		public float ReactionTimeMax => _mapLevelToReactionTime[10];
	}
}
