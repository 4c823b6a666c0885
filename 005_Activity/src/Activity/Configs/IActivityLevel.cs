using System.Collections.Generic;
using Jaltador.Serializable;

namespace Activity.Configs
{
    /// <summary>
    /// Provides an abstraction that allows Activity.Configs.ConfigProvider to
    /// depend on this rather than ChallengePreferences directly.
    /// </summary>
    public interface IActivityLevel
    {
        /// <summary>
        /// Returns the current level for the given configuration setting.
        /// </summary>
        /// <remarks>
        /// Thought about making this an extension method for LevelConfig
        /// instead of an interface; that would add:
        /// <code>
        ///   public ConfigName GetConfigName(ConfigType)
        /// </code>
        /// to LevelConfig
        /// </remarks>
        /// <param name="config">The config entry type for which to return the
        /// current level.</param>
        /// <returns>The current level; 0 if none have been set.</returns>
        int GetConfigLevel(ConfigName config);
    }

    /// <summary>
    /// Lists and display text come from the implementer for a given config name and level.
    /// </summary>
    public interface IConfigProvider
    {
        List<LevelConfig> GetAllConfigs();
        List<ConfigName> GetActivityConfigNames();
        List<ConfigName> GetAllConfigNames();
        string GetConfigValueDisplayString(ConfigName configName, int level);
    }
}
