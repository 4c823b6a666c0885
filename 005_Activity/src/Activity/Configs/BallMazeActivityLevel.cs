/*
 * Ball maze's level store keeps its levels under their own save group. Its provider is built
 * around this instance, so provider reads come back through these saved levels.
 */
using General.Configuration;

namespace Activity.Configs
{
    public class BallMazeActivityLevel : ActivityLevel
    {
        public override ModuleType ModuleType => ModuleType.BallMaze;
        public override string ConfigSaveKeyGroupName => "BallMazeConfigs";
        protected override IConfigProvider ConfigProvider => Configs;
        private BallMazeConfigProvider Configs { get; }

        public BallMazeActivityLevel()
        {
            Configs = new BallMazeConfigProvider(this);
        }
    }
}
