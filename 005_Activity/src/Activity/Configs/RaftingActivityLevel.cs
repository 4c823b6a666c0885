/*
 * Rafting's level store keeps its levels under a rafting-specific save group. The provider it
 * creates and exposes reads its levels through this instance.
 */
using General.Configuration;

namespace Activity.Configs
{
    /// <summary>
    /// Configured to the logged in client.
    /// </summary>
    public class RaftingActivityLevel : ActivityLevel
    {
        public override string ConfigSaveKeyGroupName => "RaftingConfigs";
        public override ModuleType ModuleType => ModuleType.Rafting;
        protected override IConfigProvider ConfigProvider => Configs;
        public RaftingConfigProvider Configs { get; }
        
        public RaftingActivityLevel()
        {
            Configs = new RaftingConfigProvider(this);
        }

    }
}
