/*
 * Cycling's level store saves its levels under a cycling-specific group. Its provider is built
 * around this instance, so the reaction-time value follows the saved level.
 */
using General.Configuration;

namespace Activity.Configs
{
    /// <summary>
    /// Configured to the logged in client.
    /// </summary>
    public class CyclingActivityLevel : ActivityLevel
    {
        CyclingConfigProvider Configs { get; }
        public override ModuleType ModuleType => ModuleType.Cycling;

        public override string ConfigSaveKeyGroupName => "CyclingConfigs";

        protected override IConfigProvider ConfigProvider => Configs;

        public CyclingActivityLevel()
        {
            Configs = new CyclingConfigProvider(this);
        }
    }
}
