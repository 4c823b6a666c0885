/*
 * Draws the mountain home tile. After MountainManager loads, it reads the current climb, asks the
 * shared story teller for a story, and puts the peak title and story text on the tile. Redraws
 * that do not spend news happen on enable (if not yet drawn this visit), on progress changes and
 * on relocalization. Refresh spends news and Replay does not. PlayArrival animates from the
 * previous story to the current one.
 */
using System;
using General.Mountains;
using I2.Loc;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
	public class MountainTileView : HomeScreenTileView
	{
		[SerializeField]
		private HomeScreenTile _tile;

		private string _peakNameKey;

		private static MountainTileStoryTeller StoryTeller => HomeStoryMemory.Mountain;

		public override HomePanelId Panel => HomePanelId.Mountain;

		public override IPanelStory CurrentStory => StoryTeller.CurrentStory;

		private void OnEnable()
		{
			SingletonC<MountainManager>.Instance.ProgressChanged += HandleProgressChanged;
			LocalizationManager.OnLocalizeEvent += Relocalize;
			if (!DrawnThisVisit)
			{
				Redraw();
			}
		}

		private void OnDisable()
		{
			SingletonC<MountainManager>.Instance.ProgressChanged -= HandleProgressChanged;
			LocalizationManager.OnLocalizeEvent -= Relocalize;
			ForgetVisit();
		}

		private void Relocalize()
		{
			// When a current story already exists for this visit, only its text is re-rendered in
			// the new language instead of reloading.
			if (!DrawnThisVisit || !StoryTeller.HasCurrent)
			{
				Redraw();
			}
			else
			{
				SetStory(StoryTeller.Current);
			}
		}

		private void HandleProgressChanged()
		{
			Redraw();
		}

		private void Redraw()
		{
			Read(spendNews: false, null);
		}

		public override void Refresh(Action<IPanelStory> told)
		{
			Read(spendNews: true, told);
		}

		public override void Replay(Action<IPanelStory> told)
		{
			Read(spendNews: false, told);
		}

		private void Read(bool spendNews, Action<IPanelStory> told)
		{
			SingletonC<MountainManager>.Instance.LoadAsync(delegate
			{
				// Unity's null check for a destroyed component; the load callback may arrive after
				// destruction. Callers then receive null.
				if (this == null)
				{
					told?.Invoke(null);
				}
				else
				{
					var (getMountainResult, mountainStateAndData) = SingletonC<MountainManager>.Instance.GetCurrentMountain();
					if (getMountainResult != MountainManager.GetMountainResult.Success)
					{
						told?.Invoke(null);
					}
					else
					{
						// News is spent only when requested and the component is still active and
						// enabled.
						told?.Invoke(Apply(mountainStateAndData, spendNews && isActiveAndEnabled));
					}
				}
			});
		}

		public override string Subject
		{
			get
			{
				if (string.IsNullOrEmpty(_peakNameKey))
				{
					return null;
				}
				return ForSpeech(LocalizationManager.GetTranslation(_peakNameKey));
			}
		}

		private static string ForSpeech(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return name;
			}
			// Periods are dropped from these abbreviations in the spoken subject, for example "Mt.
			// X" becomes "Mt X".
			return name.Replace("St.", "St").Replace("Mt.", "Mt").Replace("Ft.", "Ft");
		}

		private MountainTileStory Apply(MountainStateAndData stateAndData, bool spendNews)
		{
			MountainTileStory mountainTileStory = StoryTeller.Tell(stateAndData.Mountain, stateAndData.CurrentState, spendNews);
			_peakNameKey = stateAndData.Mountain.NameKey;
			_tile.SetTitleTerm(_peakNameKey);
			SetStory(mountainTileStory);
			MarkDrawn();
			return mountainTileStory;
		}

		private void SetStory(MountainTileStory story)
		{
			_tile.SetStory(PanelStoryText.Format(story), story.Progress, story.IsNews);
		}

		public override void PlayArrival()
		{
			// The arrival animation needs both a previous story and a drawing made this visit, and
			// it is skipped when the walk plan is empty.
			if (StoryTeller.HasPrevious && DrawnThisVisit)
			{
				MountainTileStory previous = StoryTeller.Previous;
				MountainTileStory current = StoryTeller.Current;
				var plan = PanelStoryWalk.Plan(previous.Progress, current.Progress, Crossings(previous, current));
				if (plan.Count != 0)
				{
					_tile.Arrive(PanelStoryText.Format(previous), previous.Progress, PanelStoryText.Format(current), current.Progress, current.IsNews, plan, PanelStoryWalk.SecondsPerStep);
				}
			}
		}

		public static int Crossings(MountainTileStory from, MountainTileStory to)
		{
			// Returns 0 when neither type nor camp changed, and 1 when moving into any type other
			// than NextMilestone. A move into NextMilestone also returns 0.
			if (from.Type == to.Type && from.CampNumber == to.CampNumber)
			{
				return 0;
			}
			if (to.Type != MountainStoryType.NextMilestone)
			{
				return 1;
			}
			return 0;
		}
	}
}
