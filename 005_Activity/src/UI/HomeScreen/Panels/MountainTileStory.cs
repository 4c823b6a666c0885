/*
 * Holds an immutable description of what the mountain tile says. Build chooses a story type from
 * climb state and from what has already been announced. The checks run in this order: completion,
 * a new camp reached, a peak not yet announced, a climb not yet started, and otherwise the next
 * milestone. Score, Kind, TermKey and FormatArgs are all derived from Type, together with the
 * first-telling flag, minutes and camp number, and feed the shared panel-story machinery.
 */
using System;
using System.Collections.Generic;
using General.Mountains;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
	public readonly struct MountainTileStory : IPanelStory
	{
		private const string TermRoot = "HomeScreen/MountainTile/Story/";

		public MountainStoryType Type { get; }

		public HomeRoute Route => new HomeRoute(HomePanelId.Mountain);

		public int Score
		{
			get
			{
				// First tellings of AllPeaksClimbed and ClimbBegins outrank their repeats.
				// NextMilestone and any unlisted type are scored by CountdownScore from Minutes.
				return Type switch
				{
					MountainStoryType.AllPeaksClimbed => IsFirstTelling ? 60 : 15,
					MountainStoryType.ClimbBegins => IsFirstTelling ? 19 : 5,
					MountainStoryType.CampReached => 25,
					_ => CountdownScore.For(Minutes),
				};
			}
		}

		public StoryKind Kind
		{
			get
			{
				// CampReached and any other unlisted type fall through to New, which makes IsNews
				// true.
				return Type switch
				{
					MountainStoryType.AllPeaksClimbed => IsFirstTelling ? StoryKind.Celebration : StoryKind.Scheduled,
					MountainStoryType.ClimbBegins => IsFirstTelling ? StoryKind.Celebration : StoryKind.Default,
					MountainStoryType.NextMilestone => StoryKind.Default,
					_ => StoryKind.New,
				};
			}
		}

		public string TermKey => Type switch
		{
			MountainStoryType.AllPeaksClimbed => "HomeScreen/MountainTile/Story/AllPeaksClimbed",
			MountainStoryType.ClimbBegins => "HomeScreen/MountainTile/Story/ClimbBegins",
			MountainStoryType.CampReached => "HomeScreen/MountainTile/Story/CampReached",
			_ => "HomeScreen/MountainTile/Story/" + (IsSummitNext ? "NextPeak" : "NextCamp"),
		};

		public object[] FormatArgs => Type switch
		{
			MountainStoryType.NextMilestone => IsSummitNext ? new object[1] { Minutes } : new object[2] { Minutes, CampNumber },
			MountainStoryType.CampReached => new object[1] { CampNumber },
			_ => Array.Empty<object>(),
		};

		public int Minutes { get; }

		public int CampNumber { get; }

		public float? Progress { get; }

		public bool IsNews => Kind == StoryKind.New;

		public bool IsFirstTelling { get; }

		public bool IsSummitNext
		{
			get
			{
				if (Type == MountainStoryType.NextMilestone)
				{
					// Build stores a 1-based camp number, or 0 when only the summit remains, so 0
					// means the summit is next.
					return CampNumber == 0;
				}
				return false;
			}
		}

		private MountainTileStory(MountainStoryType type, int minutes, int campNumber, float? progress, bool isFirstTelling = false)
		{
			Type = type;
			Minutes = minutes;
			CampNumber = campNumber;
			Progress = progress;
			IsFirstTelling = isFirstTelling;
		}

		public static MountainTileStory Build(Mountain mountain, MountainState state, int campsSeen, bool rangeAnnounced, bool peakAnnounced = true)
		{
			// Completion outranks every other story. It counts as a first telling only while the
			// range has not yet been announced.
			if (state.IsComplete)
			{
				return new MountainTileStory(MountainStoryType.AllPeaksClimbed, 0, 0, 1f, !rangeAnnounced);
			}
			float num = Mathf.Clamp01(state.FractionComplete);
			IReadOnlyList<float> campPositionsFractional = mountain.CampPositionsFractional;
			// More camps than have been announced produce a CampReached story carrying the total
			// camp count.
			if (state.Camps.Count > campsSeen)
			{
				return new MountainTileStory(MountainStoryType.CampReached, 0, state.Camps.Count, null);
			}
			// An unannounced peak is told as a first-telling ClimbBegins, even partway up.
			if (!peakAnnounced)
			{
				return new MountainTileStory(MountainStoryType.ClimbBegins, 0, 0, null, isFirstTelling: true);
			}
			if (num <= 0f)
			{
				return new MountainTileStory(MountainStoryType.ClimbBegins, 0, 0, null);
			}
			int num2 = NextCampIndex(num, campPositionsFractional);
			float num3 = ((num2 >= 0) ? campPositionsFractional[num2] : 1f);
			// Never less than 1 minute. With camps 0.25, 0.5 and 0.75, a fraction of 0.42 and 300
			// minutes, the next camp is index 1 at 0.5, giving 24 minutes and camp number 2. Past
			// the last camp the target is 1 and the camp number is 0.
			int a = Mathf.Max(1, Mathf.RoundToInt((num3 - num) * mountain.ClimbingTime));
			return new MountainTileStory(MountainStoryType.NextMilestone, a, (num2 >= 0) ? (num2 + 1) : 0, StretchProgress(num, campPositionsFractional));
		}

		/// <summary>
		/// Gives progress within the current stretch, between the last camp at or below the
		/// fraction and the first camp above it, with 0 and 1 as the bounds. For 0.42 between 0.25
		/// and 0.5 the result is 0.17 / 0.25 = 0.68. Camps are walked in list order.
		/// </summary>
		private static float StretchProgress(float fraction, IReadOnlyList<float> camps)
		{
			float num = 0f;
			float num2 = 1f;
			foreach (float camp in camps)
			{
				if (camp <= fraction)
				{
					num = camp;
					continue;
				}
				num2 = camp;
				break;
			}
			float num3 = num2 - num;
			// A stretch of zero or negative width counts as finished.
			if (!(num3 <= 0f))
			{
				return Mathf.Clamp01((fraction - num) / num3);
			}
			return 1f;
		}

		private static int NextCampIndex(float fraction, IReadOnlyList<float> camps)
		{
			for (int i = 0; i < camps.Count; i++)
			{
				if (camps[i] > fraction)
				{
					return i;
				}
			}
			// No camp lies beyond the fraction, so the summit is the next milestone.
			return -1;
		}
	}
}
