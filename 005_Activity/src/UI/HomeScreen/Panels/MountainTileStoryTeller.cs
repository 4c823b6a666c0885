/*
 * Keeps per-peak memory of which camps, completion and peak start the tile has already announced,
 * and passes that memory to MountainTileStory.Build. When news is spent, the state just told is
 * marked as announced. SyncPeak resets the memory whenever the peak changes.
 */
using General.Mountains;

namespace UI.HomeScreen.Panels
{
	public class MountainTileStoryTeller : PanelStoryTeller<MountainTileStory>
	{
		public override HomePanelId Panel => HomePanelId.Mountain;

		private int _announcedCamps;

		private bool _announcedRange;

		private bool _announcedPeak = true;

		private MountainID _peak;

		public MountainTileStory Tell(Mountain mountain, MountainState state, bool spendNews = true)
		{
			SyncPeak(state);
			MountainTileStory story = MountainTileStory.Build(mountain, state, _announcedCamps, _announcedRange, _announcedPeak);
			if (spendNews)
			{
				_announcedCamps = state.Camps.Count;
				_announcedRange |= state.IsComplete;
				_announcedPeak = true;
			}
			return Told(story, spendNews);
		}

		private void SyncPeak(MountainState state)
		{
			if (_peak != state.MountainID)
			{
				// On the first peak ever seen, its existing camps and completion count as already
				// announced. A later switch to another peak starts from zero camps, with the peak
				// unannounced and completion not yet announced.
				bool flag = _peak == MountainID.None;
				_announcedCamps = (flag ? state.Camps.Count : 0);
				_announcedRange = flag && state.IsComplete;
				_announcedPeak = flag;
				_peak = state.MountainID;
			}
		}
	}
}
