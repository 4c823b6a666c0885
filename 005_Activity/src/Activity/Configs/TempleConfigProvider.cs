/*
 * Temple's two configs, exertion difficulty and puzzle difficulty, have values equal to their
 * levels, so there are no lookup tables. GetConfigValue returns the current level as an
 * invariant-culture string for either name and throws for any other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Activity.Configs
{
	public class TempleConfigProvider : ConfigProvider
	{
		public TempleConfigProvider(IActivityLevel configLevel) : base(configLevel)
		{
		}

		public override List<ConfigName> GetActivityConfigNames()
		{
			var configNames = new List<ConfigName>
			{
				ConfigName.ExertionDifficulty,
				ConfigName.PuzzleDifficulty
			};
			return configNames;
		}

		public override string GetConfigValue(ConfigName configName)
		{
			string retVal;
			switch (configName)
			{
				case ConfigName.ExertionDifficulty:
					retVal = ExertionDifficulty.ToString(CultureInfo.InvariantCulture);
					break;
				case ConfigName.PuzzleDifficulty:
					retVal = PuzzleDifficulty.ToString(CultureInfo.InvariantCulture);
					break;
				default:
					throw new ArgumentOutOfRangeException("configName", configName, null);
			}
			return retVal;
		}

		/// <summary>
		/// The given level is shown, since the Temple values are the levels themselves. TimeOfPlay is
		/// not among this provider's names, so GetConfigValue throws before that branch is reached.
		/// </summary>
		public override string GetConfigValueDisplayString(ConfigName configName, int level)
		{
			// Both listed names show the passed level directly. Any other name goes to
			// GetConfigValue, which throws.
			var configValue = configName is ConfigName.ExertionDifficulty or ConfigName.PuzzleDifficulty
				? level.ToString(CultureInfo.InvariantCulture)
				: GetConfigValue(configName);

			return configName == ConfigName.TimeOfPlay ? $"{configValue:F0} min" : configValue;
		}

		/// <summary>
		/// The level is used as the value itself, unlike in the providers that use tables.
		/// </summary>
		public int ExertionDifficulty => GetConfigLevel(ConfigName.ExertionDifficulty);

		public int PuzzleDifficulty => GetConfigLevel(ConfigName.PuzzleDifficulty);
	}
}
