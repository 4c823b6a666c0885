/*
 * Temple activity level. Besides its module type and save key group, it changes exertion
 * difficulty by the requested delta, but changes puzzle difficulty by an offset from the puzzle
 * result tracker. SetPuzzleResultTracker must be called before any level change, because
 * ChangeConfigLevelsBy reads the tracker.
 */
using Activity.Temple;
using General.Configuration;
using UnityEngine;

namespace Activity.Configs
{
	public class TempleActivityLevel : ActivityLevel
	{
		private readonly TempleConfigProvider _configs;
		public override ModuleType ModuleType => ModuleType.Temple;
		public override string ConfigSaveKeyGroupName => "TempleConfigs";
		protected override IConfigProvider ConfigProvider => _configs;

		private PuzzleResultTracker _puzzleResultTracker;
		
		public TempleActivityLevel()
		{
			_configs = new TempleConfigProvider(this);
		}
		
		public void SetPuzzleResultTracker(PuzzleResultTracker puzzleResultTracker)
		{
			_puzzleResultTracker = puzzleResultTracker;
		}
		
		protected override void ChangeConfigLevelsBy(int deltaLevel)
		{
			ChangeConfigLevelBy(ConfigName.ExertionDifficulty, deltaLevel);

			var puzzleDifficultyOffset = _puzzleResultTracker.ResultsToDifficultyChange();

			Debug.Log($"Temple puzzle difficulty change: {puzzleDifficultyOffset}");
			ChangeConfigLevelBy(ConfigName.PuzzleDifficulty, puzzleDifficultyOffset);
		}
	}
}
