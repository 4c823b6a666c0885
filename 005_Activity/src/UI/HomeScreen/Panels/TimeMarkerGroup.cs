using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// A run of neighbouring exercises whose last-played figures read as <em>one</em> time.
	/// </summary>
	public readonly struct TimeMarkerGroup
	{
		/// <summary>Where in the list the run starts, so a view slots the group in at the position its first exercise already holds.</summary>
		public int First { get; }
		public LastPlayedFigure When { get; }
		/// <summary>How many exercises the run covers - one is a group of one.</summary>
		public int Exercises { get; }
		/// <summary>Time spent, summed over the run's own members.</summary>
		public int Minutes { get; }

		private TimeMarkerGroup(int first, LastPlayedFigure when, int exercises, int minutes)
		{
			First = first;
			When = when;
			Exercises = exercises;
			Minutes = minutes;
		}

		/// <summary>
		/// Groups the figures that are next to each other <em>and</em> read the same, summing their minutes. Every exercise lands in exactly one
		/// group, so a lone figure is a group of one.
		/// </summary>
		public static List<TimeMarkerGroup> From(IReadOnlyList<LastPlayedFigure> whens, IReadOnlyList<int> minutes)
		{
			List<TimeMarkerGroup> groups = new List<TimeMarkerGroup>();
			// The loop always moves forward, because the inner loop takes at least element i,
			// which matches itself.
			for (int i = 0; i < whens.Count;)
			{
				int j = i;
				int group = 0;
				// Only neighbouring figures can join a group, so equal figures separated by a
				// different one make two separate groups. The minutes list must be at least as
				// long as whens.
				while (j < whens.Count && whens[j].SameAs(whens[i]))
				{
					group += minutes[j];
					j++;
				}
				groups.Add(new TimeMarkerGroup(i, whens[i], exercises: j - i, minutes: group));
				i = j;
			}
			return groups;
		}
	}
}
