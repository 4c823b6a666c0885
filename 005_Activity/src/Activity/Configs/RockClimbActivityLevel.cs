/*
 * Rock climb activity level. It supplies its module type and save key group, and it creates a
 * RockClimbConfigProvider bound to itself, which the base class uses as its provider.
 */
using General.Configuration;

namespace Activity.Configs
{
	public class RockClimbActivityLevel : ActivityLevel
	{
		private RockClimbConfigProvider Configs { get; }
		public override ModuleType ModuleType => ModuleType.RockClimb;
		public override string ConfigSaveKeyGroupName => "RockClimbConfigs";

		protected override IConfigProvider ConfigProvider => Configs;

		public RockClimbActivityLevel()
		{
			Configs = new RockClimbConfigProvider(this);
		}
	}
}
