/*
 * Slalom activity level. It reports its module type and save key group, and it exposes its
 * SlalomConfigProvider publicly. The constructor creates that provider with this level as its
 * source of config levels.
 */
using General.Configuration;

namespace Activity.Configs
{
	public class SlalomActivityLevel : ActivityLevel
	{
		private const float WeightShiftFailurePercentThreshold = 0.5f;
		private const float WeightShiftSuccessPercentThreshold = 0.7f;
		private const float SquatFailurePercentThreshold = 0.5f;
		private const float SquatSuccessPercentThreshold = 0.7f;
		public override ModuleType ModuleType => ModuleType.Slalom;

		public SlalomConfigProvider Configs { get; }
		public override string ConfigSaveKeyGroupName => "SlalomConfigs";

		protected override IConfigProvider ConfigProvider => Configs;

		public SlalomActivityLevel()
		{
			Configs = new SlalomConfigProvider(this);
		}
	}
}
