/*
 * Pickleball's level store saves its levels under a pickleball group. Its publicly exposed
 * provider reads the exertion level back through this instance.
 */
using General.Configuration;

namespace Activity.Configs {
    public class PickleballActivityLevel : ActivityLevel {
        public PickleballConfigProvider Configs { get; }
        public override ModuleType ModuleType => ModuleType.Pickleball;

        public override string ConfigSaveKeyGroupName => "PickleballConfigs";

        protected override IConfigProvider ConfigProvider => Configs;

        public PickleballActivityLevel() {
            Configs = new PickleballConfigProvider(this);
        }
    }
}
